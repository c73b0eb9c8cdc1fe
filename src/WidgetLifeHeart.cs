/*
 * Draws a life count as a heart built from four quarter pieces, using a regular or a temporary
 * layout. A multi-heart total shows a number label.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WidgetLifeHeart : Widget
{
	[Serializable]
	private class HeartLayout
	{
		public GameObject container;

		public GameObject full;

		public GameObject[] pieces = new GameObject[4];

		public void UpdateState(int numPieces)
		{
			this.container.SetActive(true);
			// Four or more pieces show the whole-heart object. Fewer pieces show the first
			// numPieces quarters, so 3 lights pieces 0–2.
			bool isFull = numPieces >= 4;
			this.full.SetActive(isFull);
			for (int i = 0; i < 4; i++)
			{
				this.pieces[i].SetActive(!isFull && i < numPieces);
			}
		}
	}

	[SerializeField]
	private HeartLayout regularLayout;

	[SerializeField]
	private HeartLayout tempLayout;

	[SerializeField]
	private tk2dTextMesh labelAmount;

	public void UpdateState(int numPieces, bool isTemp)
	{
		this.regularLayout.container.SetActive(false);
		this.tempLayout.container.SetActive(false);
		labelAmount.SetActive(false);
		// Both layouts and the label are hidden first, so zero or negative counts show nothing.
		if (numPieces > 0)
		{
			HeartLayout heartLayout = (!isTemp) ? this.regularLayout : this.tempLayout;
			heartLayout.UpdateState(numPieces);
		}
		if (numPieces > 4)
		{
			// Integer division drops leftover pieces: 9 pieces show a full heart and the label
			// "2". Exactly 4 shows the full heart with no label.
			int wholeHearts = numPieces / 4;
			labelAmount.SetActive(true);
			labelAmount.text = wholeHearts.ToString();
		}
	}
}
