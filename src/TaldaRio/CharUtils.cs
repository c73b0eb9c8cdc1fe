/*
 * Maps each accented lowercase vowel to its plain letter, one char at a time; uppercase letters,
 * other accented letters and every other character are returned unchanged.
 */
namespace TaldaRio
{
	public class CharUtils
	{
		#region Diacritic.

		public static char RemoveDiacritic(char input)
		{
			switch (input)
			{
			case 'à':
			case 'á':
			case 'â':
			case 'ã':
			case 'ä': return 'a';
			case 'è':
			case 'é':
			case 'ê':
			case 'ë': return 'e';

			case 'ì':
			case 'í':
			case 'î':
			case 'ï': return 'i';

			case 'ò':
			case 'ó':
			case 'ô':
			case 'õ':
			case 'ö': return 'o';

			case 'ù':
			case 'ú':
			case 'û':
			case 'ü': return 'u';

			default: return input;
			}
		}

		#endregion
	}
}
