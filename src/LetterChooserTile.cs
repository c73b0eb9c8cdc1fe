/*
 * A tappable tile that stores one character, shows it in upper case on its "LabelCharacter" child,
 * and lets its sprite colour be set.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using UnityEngine;

public class LetterChooserTile : TaldaRio.Button {

	public char Character { get; private set; }
	
	public void Init(char newCharacter){
		Character = newCharacter;
		tk2dTextMesh label = transform.Find("LabelCharacter").GetComponent<tk2dTextMesh>();
		label.text = Character.ToString().ToUpper();
	}

    public void SetBackgroundColor(Color color){
        // Assigns the colour to the current sprite through Map.
        CurrentSprite.Map(cs => {
            Color newcolor = color;
            cs.color = newcolor;
            return newcolor;
        });
    }
}
