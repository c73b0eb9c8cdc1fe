/*
 * Sets up a bingo ball node. On awake it bumps a static live-ball count and finds its label and
 * sprite. On Init it stores its index and number, renames itself, writes the number into the
 * label, and picks the sprite and label color from the preset arrays. GetPresetIndex returns 0
 * here, so subclasses choose the preset slot; a stencil refresh is scheduled 0.2 seconds after
 * Init.
 */
using UnityEngine;
using TaldaRio;

public class BingoBallBase : Node 
{
	public string[] SpritePresets = new string[5];
	public ShaderPreset[]  Presets   = new ShaderPreset[5];
	public ShaderPreset[]  LabelPresets 	 = new ShaderPreset[5];
	
	public int      Number   { get; private set; }
	public int		Index	 { get; private set; }

	/// <summary>
	/// Rises in OnAwake and falls in OnDie, so it counts balls that are awake and not yet dead.
	/// </summary>
	public static int BALL_COUNT = 0;
	
	protected Node offsetLabel;
	protected tk2dTextMesh labelBall;
	protected tk2dSprite spriteBall;
	
	public delegate void OnFinishedDelegate(BingoBallBase ball);
	public OnFinishedDelegate OnFinished;

	protected override void OnAwake ()
	{
		base.OnAwake();
		BALL_COUNT++;
		
		offsetLabel = GetChildWidget<Node>("OffsetLabel");
		labelBall = GetChildLabel("LabelBall");
		
		InitSpriteBall ();	
	}

	protected virtual void InitSpriteBall ()
	{
		spriteBall = GetComponent<tk2dSprite>();
	}

	public virtual void Init(BSpline spline, int ballNumber, int ballIndex)
	{	
		Index  = ballIndex;
		SetBallNumber(ballNumber);
		this.name = "BALL_" + Number;
		
		Invoke("RefreshStencil", 0.2f);
	}

	public virtual void SetBallNumber (int ballNumber)
	{
		Number = ballNumber;
		labelBall.text = Number.ToString();
		SetBallPreset(Number);
	}
	
    void SetBallPreset (int number)
	{
        int spriteIdx = GetPresetIndex (number);

		spriteBall.SetSprite (SpritePresets[spriteIdx]);
		labelBall.color = LabelPresets [spriteIdx].VertextColor;
	}

	protected virtual int GetPresetIndex (int number)
	{
		return 0;
	}

	void RefreshStencil()
	{
		if(GetComponent<TaldaRio.UI.Shaders.StencilContent>() != null)
			GetComponent<TaldaRio.UI.Shaders.StencilContent>().RefreshCustomParams();
	}
	
	protected override void OnDie() 
	{
		base.OnDie();
		BALL_COUNT--;
	}
}
