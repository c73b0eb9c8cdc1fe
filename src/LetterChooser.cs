/*
 * Builds one tile per distinct letter and shows vowels, consonants or both, depending on the mode.
 * InitLetters must run first, because switching modes looks up tiles by character and would fail
 * without them. Touching a tile raises OnChoosedLetter, and HighlightTiles recolours tiles that
 * match a list of strings.
 */
using TaldaRio;
using TaldaRio.UI.Widgets;
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.UI;

public class LetterChooser : Node
{
	public GameObject LetterChooserTileExample;
	private readonly Dictionary<char, GameObject> tiles = new Dictionary<char, GameObject>();

	public LetterChooser.LetterChoosed OnChoosedLetter;
	
	public Color NormalColor = new Color32(255, 255, 255, 255);
	public Color HighlightedColor = new Color32(144, 195, 212, 255);

	public enum Mode : int {
		Vowels = 0,
		Consonants = 1,
		Combined = 2,
	}
	
	private Mode _mode = Mode.Vowels;
	
	char[] vowels;
	char[] consonants;
	
	public Mode ChooserMode{
		get{
			return _mode;
		}
		set{
			_mode = value;
			UpdatedMode();
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
	}
	
	public void InitLetters(char[] newVowels, char[] newConsonants){
		vowels = newVowels;
		consonants = newConsonants;
		
		// The vowels and consonants are merged and sorted so that tiles are created, and laid out,
		// in character order.
		List<char> sortedList = new List<char>(newVowels.Length+newConsonants.Length);
		sortedList.AddRange(vowels);
		sortedList.AddRange(consonants);
		sortedList.Sort();
		
		char[] abecedary = sortedList.ToArray();
		
		UpdatedLetters(abecedary);
	}
	
	private void UpdatedLetters(char[] abecedary){
		for (int i = 0; i < abecedary.Length; i++){
			char character = abecedary[i];
			
			// The dictionary keys on the character, so a duplicate letter, or a letter from an
			// earlier InitLetters call, gets no second tile, and no tile is ever removed.
			if (tiles.ContainsKey(character)){
				continue;
			}
			tiles.Add(character, NewTile(character));
		}
        GetComponent<TaldaRio.GridLayout>().Layout();
	}
	
	private void UpdatedMode(){
		switch (ChooserMode){
			case Mode.Vowels:
				EnableConsonants(false);
				EnableVowels(true);
				break;
			case Mode.Consonants:
				EnableConsonants(true);
				EnableVowels(false);
				break;
			case Mode.Combined:
				EnableConsonants(true);
				EnableVowels(true);
				break;
		}
		GetComponent<TaldaRio.GridLayout>().Layout();
	}
	
	private void EnableConsonants(bool enable){
		// When no letters have been set yet, the mode is stored and nothing is toggled.
		if (consonants == null){
			return;
		}
		for (int i = 0; i < consonants.Length; i++){
			tiles[consonants[i]].gameObject.SetActive(enable);
		}
	}
	
	private void EnableVowels(bool enable){
		if (vowels == null){
			return;
		}
		for (int i = 0; i < vowels.Length; i++){
			tiles[vowels[i]].gameObject.SetActive(enable);
		}
	}

	private GameObject NewTile(char character)
	{
		GameObject newTile = UnityEngine.Object.Instantiate(LetterChooserTileExample) as GameObject;
		newTile.transform.parent = transform;
		newTile.transform.localPosition = Vector2.zero;
		newTile.transform.localScale = Vector2.one;
		newTile.name = "Tile." + character.ToString().ToUpper();
		LetterChooserTile tileComponent = newTile.GetComponent<LetterChooserTile>();

		tileComponent.Init(character);
		
		// OnChoosedLetter is read at touch time, so a handler assigned after the tiles exist still
		// receives the touch.
		tileComponent.OnTouched = delegate {
			if (OnChoosedLetter != null){
				OnChoosedLetter(tileComponent);
			}
		};

		return newTile;
	}
	
	public void HighlightTiles(List<string> chars){
		foreach (var pair in tiles){
			LetterChooserTile tile = pair.Value.GetComponent<LetterChooserTile>();
			if ((bool) tile){
				// Keys are compared as one-character strings with List.Contains, so the match
				// depends on case.
				tile.SetBackgroundColor(chars.Contains(pair.Key.ToString()) ? HighlightedColor : NormalColor);

			}
		}

	}
	
	public delegate void LetterChoosed(LetterChooserTile tile);
}
