/*
 * Defines the interfaces Unity components use to expose a skeleton, its data asset, renderer and
 * animation state, plus the bone-update events of an animated skeleton. MeshGeneratorBuffers
 * bundles vertex data for a MeshGeneratorDelegate callback.
 */
namespace Spine.Unity
{
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }

    public interface IHasSkeletonComponent
    {
        ISkeletonComponent SkeletonComponent { get; }
    }

    public interface IHasSkeletonDataAsset
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
    }

    public interface IHasSkeletonRenderer
    {
        SkeletonRenderer SkeletonRenderer { get; }
    }

    /// <summary>
    /// Three bone-update events are exposed, each receiving the animation that raised it.
    /// </summary>
    public interface ISkeletonAnimation
    {
        event UpdateBonesDelegate UpdateLocal;

        event UpdateBonesDelegate UpdateWorld;

        event UpdateBonesDelegate UpdateComplete;

        Skeleton Skeleton { get; }
    }

    public interface ISkeletonComponent
    {
        SkeletonDataAsset SkeletonDataAsset { get; }

        Skeleton Skeleton { get; }
    }

    /// <summary>
    /// As a struct, it is copied into each delegate call, but its arrays remain shared references,
    /// so writes to their elements reach the caller.
    /// </summary>
    public struct MeshGeneratorBuffers
    {
        public int vertexCount;
        public UnityEngine.Vector3[] vertexBuffer;
        public UnityEngine.Vector2[] uvBuffer;
        public UnityEngine.Color32[] colorBuffer;
        public MeshGenerator meshGenerator;
    }

    public delegate void MeshGeneratorDelegate(MeshGeneratorBuffers buffers);

    /// <summary>
    /// Passing the animation back lets one handler serve several skeletons.
    /// </summary>
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);
}
