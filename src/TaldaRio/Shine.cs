/*
 * A pooled visual effect placed at a spawn point supplied by a ShineSpawner. Show parents it
 * there, raises its sorting order and runs a randomized grow, fade and spin animation. It goes
 * back to the spawner when that animation finishes or when the object is deactivated while Awake.
 * ReturnToPool lowers the sorting order by the same amount Show added, so reuse does not keep
 * stacking it.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class Shine : Node
    {
        public enum ShineState
        {
            Asleep,
            Awake,
        }

        public ShineState State = ShineState.Asleep;

        public ShineSpawner Spawner { get; private set; }
        public ShineSpawner.SpawnPoint SpawnPoint { get; private set; }

        public void Show(ShineSpawner spawner, ShineSpawner.SpawnPoint spawnPoint)
        {
            if ((spawnPoint != null) && (spawner != null))
            {
                SpawnPoint = spawnPoint;
                Spawner = spawner;
                transform.parent = SpawnPoint.Location;
                transform.localPosition = Vector2.zero;
                transform.localRotation = Quaternion.Euler(0, 0, 0);
                // Reset to the spawn point's origin at scale zero, so the animation grows it from
                // nothing.
                transform.localScale = Vector2.zero;

                gameObject.SetSortingLayerRecursively(SpawnPoint.SortingLayer);
                // ReturnToPool subtracts this same amount.
                this.IncSortingOrderRecursively(Spawner.baseOrderInLayer + SpawnPoint.SortingInc);

                RunAction(CreateShineAnimation().OnFinish((a) =>
                {
                    ReturnToPool();
                }));

                State = ShineState.Awake;
            }
            else
            {
                Debug.LogWarning(string.Format(
                    "Shine {0} can not show beacuse no spawner nor spawnpoint has been provided!", name));
            }
        }

        protected virtual NodeAction CreateShineAnimation()
        {
            // All three parts share one random lifetime; a lifetime of 2 gives 1 second fading in
            // to SpawnPoint.Opacity and 1 second fading out. SpawnPoint must already be set, which
            // Show does first.
            float lifetime = Random.Range(SpawnPoint.RandLifeTime.x, SpawnPoint.RandLifeTime.y);
            NodeActionScaleTo scaleTo = NodeActionScaleTo.Create(lifetime, Random.Range(SpawnPoint.RandScale.x, SpawnPoint.RandScale.y));
            SetOpacity(0);
            NodeActionSequence visibility = NodeActionSequence.Create(
                NodeActionAlphaTo.Create(lifetime * 0.5f, SpawnPoint.Opacity),
                NodeActionAlphaTo.Create(lifetime * 0.5f, 0));
            NodeActionRotateToQuat rotation = NodeActionRotateToQuat.Create(lifetime,
                Quaternion.Euler(0, 0, Random.Range(SpawnPoint.RandRotation.x, SpawnPoint.RandRotation.y)), true, true);

            NodeActionParallel result = NodeActionParallel.Create(scaleTo, visibility, rotation);

            return result;
        }

        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);
            if (!bEnable)
            {
                if (State == ShineState.Awake) ReturnToPool();
            }
        }

        public void ReturnToPool()
        {
            // Spawner is cleared at the end, so a second call, such as a deactivation after the
            // finish callback, does nothing.
            if (Spawner != null)
            {
                State = ShineState.Asleep;
                StopAllActions();
                this.IncSortingOrderRecursively(-Spawner.baseOrderInLayer - SpawnPoint.SortingInc);
                Spawner.ReturnToPool(this);
                Spawner = null;
            }
        }
    }
}
