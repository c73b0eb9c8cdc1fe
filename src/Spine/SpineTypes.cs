/*
 * Collects shared Spine enums and small interfaces: blend, mix, position, rotate, spacing and wrap
 * modes, updatable constraints with an ordering, and texture loading per atlas page.
 */
using System;

namespace Spine
{
    public enum BlendMode
    {
        Normal,
        Additive,
        Multiply,
        Screen
    }

    /// <summary>
    /// Every constraint is also an IUpdatable, so it exposes Update alongside its Order.
    /// </summary>
    public interface IConstraint : IUpdatable
    {
        int Order { get; }
    }

    public interface IHasRendererObject
    {
        object RendererObject { get; }
    }

    public interface IUpdatable
    {
        void Update();
    }

    public enum MixDirection
    {
        In,
        Out
    }

    public enum MixPose
    {
        Setup,
        Current,
        CurrentLayered
    }

    public enum PositionMode
    {
        Fixed,
        Percent
    }

    public enum RotateMode
    {
        Tangent,
        Chain,
        ChainScale
    }

    public enum SpacingMode
    {
        Length,
        Fixed,
        Percent
    }

    public interface TextureLoader
    {
        void Load(AtlasPage page, string path);

        /// <summary>
        /// Unload takes a plain object, so the loader must know which texture type it produced.
        /// </summary>
        void Unload(object texture);
    }

    public enum TextureWrap
    {
        MirroredRepeat,
        ClampToEdge,
        Repeat
    }

    /// <summary>
    /// TransformMode values overlap as bit masks: NoScaleOrReflection (6) contains NoScale (2), and
    /// OnlyTranslation (7) contains both NoRotationOrReflection (1) and NoScale (2), so
    /// HasFlag(NoScale) is true for three members.
    /// </summary>
    [Flags]
    public enum TransformMode
    {
        Normal = 0,
        OnlyTranslation = 7,
        NoRotationOrReflection = 1,
        NoScale = 2,
        NoScaleOrReflection = 6
    }
}
