/// <summary>
/// Holds the shared enums of the building game: worker state, the commands
/// issued on buildings, currencies, attack and damage styles, target movement and preference, tween
/// kinds, easing and loops, and shop categories. Every enum numbers its members implicitly from
/// zero except PayType.
/// </summary>
namespace BE
{
    public enum BEWorketState
    {
        None,
        Idle,
        Move,
        Work,
    }
    
    /// <summary>
    /// 유저 .* or 콘텐츠 관련 커맨드 타입
    /// </summary>
    public enum CommandType
    {
        None,
        Create,
        CreateCancel,
        Info,
        Upgrade,
        UpgradeCancel,
        UpgradeFinish,
        Boost,
        BoostAll,
        Training,
        Research,
        Rotate,
        Trash,
    }

    /// <summary>
    /// None = -1 puts Gold at 0, Elixir at 1 and Gem at 2. The three currencies can therefore index
    /// an array of length Max (3), and None falls outside that array.
    /// </summary>
    public enum PayType
    {
        None = -1,
        Gold,
        Elixir,
        Gem,
        Max,
    }

    public enum AttackType
    {
        None,
        Melee,
    }

    public enum TargetMove
    {
        None,
        Ground,
        Air,
        GroundnAir,
    }

    public enum PreffredTarget
    {
        None,
        Resource,
        Defense
    }

    public enum DamageType
    {
        None,
        SingleTarget,
        Splash,
    }


    public enum BETweenType
    {
        position,
        rotation,
        scale,
        alpha,
        color,
        active,
        anchoredPosition3D,
        anchoredPosition,
        size,
    }
    /// <summary>
    /// Declaration order sets the values, from linear at 0 to easeOutBack at 6, so reordering the
    /// members changes any stored values.
    /// </summary>
    public enum BETweenMethod
    {
        linear,
        easeIn,
        easeOut,
        easeInOut,
        easeOutIn,
        easeInBack,
        easeOutBack
    };
    public enum BETweenLoop
    {
        normal,
        pingpong,
        mirror,
    }

    public enum ShopType
    {
        Normal,
        InApp,
        House,
    }
}
