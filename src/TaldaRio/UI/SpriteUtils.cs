/*
 * Extension for setting currency sprites. When custom currencies are enabled in project settings
 * and the currencies prefab can be loaded, the sprite is taken from that prefab's collection;
 * otherwise it is set by name from the sprite's own collection.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio.UI
{
    public static class SpriteUtils
    {
        private static tk2dSpriteCollectionData collectionCurrencies;
        private static tk2dSpriteCollectionData GetCollectionCurrencies()
        {
            // Cached after the first successful load; a failed load leaves it null, so the next
            // call tries again.
            if (collectionCurrencies == null)
            {
                GameObject currenciesPrefab = Redirector.LoadResourceGame<GameObject>("Prefabs/Widgets/GameCurrenciesPrefab");
                if (currenciesPrefab != null)
                {
                    collectionCurrencies = currenciesPrefab.GetComponent<tk2dBaseSprite>().Collection;
                }
            }
            return collectionCurrencies;
        }

        public static void SetSpriteCurrency(this tk2dBaseSprite sprite, string spriteName)
        {
            if (BaseSettings<ProjectSettings>.GetInstance().GameSettings.UseCustomCurrencies && GetCollectionCurrencies() != null)
            {
                sprite.SetSprite(GetCollectionCurrencies(), spriteName);
            }
            else
            {
                sprite.SetSprite(spriteName);
            }
        }
    }
}
