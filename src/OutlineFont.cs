/*
 * Pushes the inspector's font and outline colors, edge limit, outline limit and smoothing onto the
 * renderer's material, writing each property only when its value differs from the cached copy last
 * written. In play mode it edits the renderer's material, and in edit mode the shared material. A
 * material whose name lacks "(Clone)" or "(Instance)" is first copied and swapped in, so the edits
 * land on that copy. Enabling resets the cached copies so the next Update writes every property
 * again.
 */
using UnityEngine;
using TaldaRio;

[ExecuteInEditMode]
public class OutlineFont : Node
{
	public Color fontColor = Color.white;
	public Color outlineColor = Color.black;

	public float fontLimit = 0.5f;
	public float outlineLimit = 0.4f;
	public float smooth = 0.025f;

	Color _fontColor		= Color.white;
	Color _outlineColor		= Color.black;

	float _fontLimit		= 0.5f;
	float _outlineLimit		= 0.4f;
	float _smooth			= 0.025f;

	protected override void OnActiveChanged ( bool bEnable )
	{
		base.OnActiveChanged ( bEnable );

		if( bEnable )
		{
			// Sentinel values make the comparisons in Update differ, so all five properties are
			// rewritten.
			_fontColor		= new Color( -1, -1, -1, -1 );
			_outlineColor	= new Color( -1, -1, -1, -1 );

			_fontLimit		= -5;
			_outlineLimit	= -5;
			_smooth			= -5;

			Update ();
		}
	}

	void Update()
	{
		Material mat = ( Application.isPlaying ) ? GetComponent< Renderer >().material : GetComponent< Renderer >().sharedMaterial;

		if( mat == null ) return;

		if( !mat.name.Contains( "(Clone)" ) && !mat.name.Contains( "(Instance)" ) )
		{
			mat				= Instantiate( mat ) as Material;
			// DontSave keeps the runtime copy from being saved with the scene.
			mat.hideFlags	= HideFlags.DontSave;

			if( Application.isPlaying ) GetComponent< Renderer >().material = mat;
			else GetComponent< Renderer >().sharedMaterial = mat;
		}

		// The cache is updated only when the shader has the property, so a missing property is
		// checked again on each Update.
		if( _fontLimit != fontLimit && mat.HasProperty( "_edgeLimit" ) )
		{
			_fontLimit = fontLimit;

			mat.SetFloat( "_edgeLimit", fontLimit );
		}

		if( _outlineLimit != outlineLimit && mat.HasProperty( "_outlineLimit" ) )
		{
			_outlineLimit = outlineLimit;

			mat.SetFloat( "_outlineLimit", outlineLimit );
		}

		if( _smooth != smooth && mat.HasProperty( "_smoothFactor" ) )
		{
			_smooth = smooth;

			mat.SetFloat( "_smoothFactor", smooth );
		}

		if( _fontColor != fontColor && mat.HasProperty( "_fontColor" ) )
		{
			_fontColor = fontColor;

			mat.SetColor( "_fontColor", fontColor );
		}

		// The outline color is stored in the shader's "_secondColor" property.
		if( _outlineColor != outlineColor && mat.HasProperty( "_secondColor" ) )
		{
			_outlineColor = outlineColor;

			mat.SetColor( "_secondColor", outlineColor );
		}
	}
}
