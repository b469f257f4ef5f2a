// Plain stand-in for XNA's Microsoft.Xna.Framework.GamerServices (sign-in, trial and marketplace
// services), which MonoGame does not have; not a rebuild of them. No one is ever signed in, the
// guide is never shown, and the game always runs as a trial (unpaid): only a test may set it paid.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        public static bool IsVisible { get { return false; } }

        public static bool IsTrialMode { get; internal set; } = true;

        // There is no marketplace to show.
        public static void ShowMarketplace(PlayerIndex player) { }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }

    public class SignedInGamer : Gamer
    {
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }
}
