using System;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class NodeActionScaleTo : NodeAction
    {
        private float initialScaleX;
        private float initialScaleY;
        private float initialScaleZ;
        private float finalScaleX;
        private float finalScaleY;
        private float finalScaleZ;
        private bool scaleSprite;
        private tk2dBaseSprite sprite;

        public NodeActionScaleTo() { }

        public override void Init(object[] args)
        {
            // Slot 0 is always the duration, so the base class sees the same layout whichever
            // overload built this action.
            base.Init(new object[1] { args.GetOrDefault(0, 0.0f) });
            // Three arguments means the uniform overload (duration, scale, spriteOnly); anything
            // else is read as (duration, x, y, z, spriteOnly), with missing slots falling back to
            // 0 or false.
            if (args.Length == 3)
            {
                finalScaleX = args.GetOrDefault(1, 0.0f);
                // A single scale value is applied to all three axes, so Create(0.5f, 2f) ends at
                // (2, 2, 2).
                finalScaleY = finalScaleZ = finalScaleX;
                scaleSprite = args.GetOrDefault(2, false);
            }
            else
            {
                finalScaleX = args.GetOrDefault(1, 0.0f);
                finalScaleY = args.GetOrDefault(2, 0.0f);
                finalScaleZ = args.GetOrDefault(3, 0.0f);
                scaleSprite = args.GetOrDefault(4, false);
            }
        }

        protected override void FetchNodeProperties()
        {
            // The start scale is read when the action starts rather than at creation, so the tween
            // begins from whatever scale the object has by then.
            if (scaleSprite)
            {
                // With scaleSprite set, the object must carry a tk2dBaseSprite; otherwise the
                // scale read that follows throws.
                sprite = GameObject.GetComponent<tk2dBaseSprite>();
                initialScaleX = sprite.scale.x;
                initialScaleY = sprite.scale.y;
                initialScaleZ = sprite.scale.z;
            }
            else
            {
                sprite = null;
                initialScaleX = GameObject.transform.localScale.x;
                initialScaleY = GameObject.transform.localScale.y;
                initialScaleZ = GameObject.transform.localScale.z;
            }
        }

        protected override void PerformActionLogic()
        {
            float x = Interpolator.Eval(initialScaleX, finalScaleX, Percent);
            float y = Interpolator.Eval(initialScaleY, finalScaleY, Percent);
            float z = Interpolator.Eval(initialScaleZ, finalScaleZ, Percent);

            Vector3 newScale = new Vector3(x, y, z);
            // A non-null sprite means sprite scaling was chosen, because the sprite is only
            // fetched in that branch.
            if (sprite != null)
                sprite.scale = newScale;
            else
                GameObject.transform.localScale = newScale;
        }

        /// <summary>
        /// Creates NodeActionScaleTo action, for scaling some objects in either 2D or 3D with specific values.
        /// </summary>
        /// <param name="duration">Time it takes to interpolate from initial to final scale.</param>
        /// <param name="scaleX">Specifies desired scale on X axis, once the duration is reached.</param>
        /// <param name="scaleY">Specifies desired scale on Y axis, once the duration is reached.</param>
        /// <param name="spriteOnly">Has no influence in 3D applications. Specifies whether only the sprite content of this object should be scaled or the object itself.</param>
        /// <param name="scaleZ">Specifies desired scale on the Z axis, once the duration is reached - only has influence in 3D applications.</param>
        public static NodeActionScaleTo Create(float duration, float scaleX, float scaleY, bool spriteOnly = false, float scaleZ = 1f)
        {
            // Arguments are ordered to match the five-slot layout that Init reads: duration, x, y,
            // z, spriteOnly.
            return NodeActionFactory.BuildNodeAction<NodeActionScaleTo>(duration, scaleX, scaleY, scaleZ, spriteOnly);
        }

        /// <summary>
        /// Creates NodeActionScaleTo action, for scaling some objects in either 2D or 3D with specific values.
        /// </summary>
        /// <param name="duration">Time it takes to interpolate from initial to final scale.</param>
        /// <param name="scale">Specifies desired scale on all axis, once the duration is reached.</param>
        /// <param name="spriteOnly">Has no influence in 3D applications. Specifies whether only the sprite content of this object should be scaled or the object itself.</param>
        public static NodeActionScaleTo Create(float duration, float scale, bool spriteOnly = false)
        {
            // Passes exactly three arguments so that Init takes the uniform-scale branch.
            return NodeActionFactory.BuildNodeAction<NodeActionScaleTo>(duration, scale, spriteOnly);
        }
    }
    /// <summary>
    /// An NodeAction for sequencing multiple NodeAction instances.
    /// Actions are performed sequentially - each action will wait for its predecessor to finish.
    /// </summary>
    public class NodeActionSequence : NodeAction
    {
        private System.Collections.Generic.Queue<NodeAction> actionQueue;
        private NodeAction runningAction;

        public NodeActionSequence() { }

        public override void Init(params object[] args)
        {
            // The sequence has no duration of its own; it finishes when the last queued action
            // finishes.
            base.Init(new object[] { 0, null });

            actionQueue = new System.Collections.Generic.Queue<NodeAction>(args.Length);
            // The params array is cast straight to NodeAction[], so every argument passed to
            // Create must be a NodeAction.
            if (args.Length > 0)
                Add((NodeAction[])(object)args);
        }

        public override void Cleanup()
        {
            // The sequence owns every queued action and the running one, and returns each of them
            // to the factory here.
            foreach (NodeAction action in actionQueue)
            {
                if (action != runningAction)
                    NodeActionFactory.ReleaseNodeAction(action);
            }
            actionQueue.Clear();
            if (runningAction != null)
            {
                NodeActionFactory.ReleaseNodeAction(runningAction);
            }
            runningAction = null;
            base.Cleanup();
        }

        /// <summary>
        /// Adds action(s) to run after actions already registered for running.
        /// </summary>
        public NodeActionSequence Add(params NodeAction[] actions)
        {
            foreach (NodeAction singleAction in actions)
            {
                // Child actions must not return themselves to the pool when they finish, because
                // this sequence releases them and may run them again on repeat.
                actionQueue.Enqueue(singleAction.SetAutoReturn(false));
            }
            return this;
        }

        public override void Update(float dt)
        {
            // Nothing advances before Run, and while the camera freeze mutex is closed when
            // PauseOnFreeze is set.
            if (runningAction == null || (PauseOnFreeze && !SceneMutexes.CameraFreezeMutexStatic.IsOpen))
                return;

            runningAction.Update(dt);

            if (runningAction.HasFinished)
            {
                // Each finished step starts the next one; when the queue is empty the sequence
                // itself ends.
                if (actionQueue.Count > 0)
                    Run();
                else
                    End();
            }
        }

        /// <summary>
        /// Start/enqueue the action.
        /// </summary>
        public override void Run()
        {
            base.Run();

            NodeAction temp = runningAction;
            // Run throws on an empty queue, so a sequence created with no actions must not be run.
            runningAction = actionQueue.Dequeue();

            // On repeat the step goes back to the tail of the queue, which makes the sequence
            // loop.
            if (CheckForRepeat())
                actionQueue.Enqueue(runningAction);

            // The previous step is released only if it is not queued again, because a repeating
            // sequence still needs it.
            if (temp != null && !actionQueue.Contains(temp))
                NodeActionFactory.ReleaseNodeAction(temp);

            runningAction.HasFinished = false;
            // A child with no target of its own inherits this sequence's GameObject.
            if (runningAction.GameObject == null)
                runningAction.GameObject = GameObject;
            runningAction.Run();
        }

        protected override void PerformActionLogic()
        {
        }

        /// <summary>
        /// Creates a NodeActionSequence, containing all the actions provided into a queue.
        /// </summary>
        /// <param name="actions">The actions to be run sequentially by this</param>
        /// <returns>The NodeAction instance</returns>
        public static NodeActionSequence Create(params NodeAction[] actions)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionSequence>(actions);
        }
    }

    /// <summary>
    /// An NodeAction for spawning multiple simultaneous actions.
    /// </summary>
    public class NodeActionSpawn : NodeAction
    {
        private System.Collections.Generic.Queue<NodeAction> actionQueue;
        private System.Collections.Generic.List<NodeAction> runningActionList;

        public NodeActionSpawn() { }

        public override void Init(params object[] args)
        {
            base.Init(new object[] { 0, null });

            actionQueue = new System.Collections.Generic.Queue<NodeAction>(args.Length);
            runningActionList = new System.Collections.Generic.List<NodeAction>(args.Length);
            foreach (NodeAction singleAction in args)
            {
                // Children are held until Run starts them, and this spawn releases them itself.
                actionQueue.Enqueue(singleAction.SetAutoReturn(false));
            }
        }

        public override void Cleanup()
        {
            foreach (NodeAction action in actionQueue)
            {
                NodeActionFactory.ReleaseNodeAction(action);
            }
            actionQueue.Clear();

            foreach (NodeAction action in runningActionList)
            {
                NodeActionFactory.ReleaseNodeAction(action);
            }
            runningActionList.Clear();
            base.Cleanup();
        }

        public override void Update(float dt)
        {
            // Returns early both before Run and after every child has been cleared.
            if (runningActionList == null || runningActionList.Count == 0)
                return;

            bool haveAllFinished = true;
            foreach (NodeAction runningAction in runningActionList)
            {
                // A finished child is not updated again, so a finished sequence does not end twice.
                if (!runningAction.HasFinished)
                    runningAction.Update(dt);
                if (!runningAction.HasFinished)
                    haveAllFinished = false;
            }

            // The spawn stops when the last of its children finishes.
            if (haveAllFinished)
                Stop(false);
        }

        public override void Run()
        {
            // Running drains the queue, so a second Run starts nothing new.
            while (actionQueue.Count > 0)
            {
                NodeAction action = actionQueue.Dequeue();
                action.GameObject = GameObject;
                action.Run();
                runningActionList.Add(action);
            }

            // These flags are set directly because the base Run is not called here.
            HasStarted = true;
            HasFinished = false;
        }

        protected override void PerformActionLogic()
        {
        }

        /// <summary>
        /// Creates a NodeActionSpawn that will run all specified actions simultaneously.
        /// </summary>
        /// <param name="actions">The actions to be run by this</param>
        /// <returns>The NodeAction instance</returns>
        public static NodeActionSpawn Create(params NodeAction[] actions)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionSpawn>(actions);
        }
    }

    public class NodeActionSpriteFadeIn : NodeAction
    {
        private tk2dSprite mesh;

        public NodeActionSpriteFadeIn() { }

        public override void Cleanup()
        {
            mesh = null;
            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            // The target must carry a tk2dSprite, or the alpha update throws.
            mesh = GameObject.GetComponent<tk2dSprite>();
        }

        protected override void PerformActionLogic()
        {
            // Only alpha changes; RGB is kept. The fade starts from 0, not from the sprite's
            // current alpha.
            float value = Interpolator.Eval(0.0f, 1.0f, Percent);

            Color meshColor = mesh.color;
            meshColor.a = value;
            mesh.color = meshColor;
        }

        /// <summary>
        /// Creates NodeActionSpriteFadeIn for fading in sprite components over a specified time.
        /// </summary>
        /// <param name="duration">The time that interpolation between fade values takes. (Initial and final alpha)</param>
        /// <returns>The NodeAction instance.</returns>
        public static NodeActionSpriteFadeIn Create(float duration, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionSpriteFadeIn>(duration, interpolator);
        }
    }

    /// <summary>
    /// Handles fading out sprite components over a specified duration.
    /// </summary>
    public class NodeActionSpriteFadeOut : NodeAction
    {
        private tk2dSprite mesh;

        public NodeActionSpriteFadeOut() { }

        public override void Cleanup()
        {
            mesh = null;
            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            mesh = GameObject.GetComponent<tk2dSprite>();
        }

        protected override void PerformActionLogic()
        {
            // Alpha is the inverse of the curve, so it goes from 1 down to 0; for example a curve
            // value of 0.25 gives alpha 0.75.
            float value = 1.0f - Interpolator.Eval(0.0f, 1.0f, Percent);

            Color meshColor = mesh.color;
            meshColor.a = value;
            mesh.color = meshColor;
        }

        /// <summary>
        /// Creates NodeActionSpriteFadeOut for fading out sprite components over a specified time.
        /// </summary>
        /// <param name="duration">The time that interpolation between fade values takes. (Initial and final alpha)</param>
        /// <returns>The NodeAction instance.</returns>
        public static NodeActionSpriteFadeOut Create(float duration, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionSpriteFadeOut>(duration, interpolator);
        }
    }

    /// <summary>
    /// Handles fading text over a specified duration.
    /// </summary>
    public class NodeActionTextFadeIn : NodeAction
    {
        private tk2dTextMesh textMesh;

        public NodeActionTextFadeIn() { }

        public override void Cleanup()
        {
            textMesh = null;
            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            textMesh = GameObject.GetComponent<tk2dTextMesh>();
        }

        protected override void PerformActionLogic()
        {
            // Alpha rises from 0 to 1, and the text colour channels are left unchanged.
            float value = Interpolator.Eval(0.0f, 1.0f, Percent);

            Color meshColor = textMesh.color;
            meshColor.a = value;
            textMesh.color = meshColor;
        }

        /// <summary>
        /// Creates NodeActionTextFadeIn for fading in text components over a specified time.
        /// </summary>
        /// <param name="duration">The time that interpolation between fade values takes. (Initial and final alpha)</param>
        /// <returns>The NodeAction instance.</returns>
        public static NodeActionTextFadeIn Create(float duration, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionTextFadeIn>(duration, interpolator);
        }
    }

    /// <summary>
    /// Handles fading out text components over a specified duration.
    /// </summary>
    public class NodeActionTextFadeOut : NodeAction
    {
        private tk2dTextMesh textMesh;

        public NodeActionTextFadeOut() { }

        public override void Cleanup()
        {
            textMesh = null;
            base.Cleanup();
        }

        protected override void FetchNodeProperties()
        {
            textMesh = GameObject.GetComponent<tk2dTextMesh>();
        }

        protected override void PerformActionLogic()
        {
            // Alpha falls from 1 to 0, mirroring the fade-in curve.
            float value = 1.0f - Interpolator.Eval(0.0f, 1.0f, Percent);

            Color meshColor = textMesh.color;
            meshColor.a = value;
            textMesh.color = meshColor;
        }

        /// <summary>
        /// Creates NodeActionTextFadeOut for fading out text components over a specified time.
        /// </summary>
        /// <param name="duration">The time that interpolation between fade values takes. (Initial and final alpha)</param>
        /// <returns>The NodeAction instance.</returns>
        public static NodeActionTextFadeOut Create(float duration, Interpolator interpolator = null)
        {
            return NodeActionFactory.BuildNodeAction<NodeActionTextFadeOut>(duration, interpolator);
        }
    }
}
