/*
 * Refuse returns true only for the local player on a managed tame whose owner TameRules.MayUse
 * rejects, and it shows that player the owner message. Other users, unmanaged tames and permitted
 * players get false, which lets the caller continue.
 */
using ImprovedTames.Logic;

namespace ImprovedTames
{
    /// <summary>
    /// Only someone who may use a tame can ride it.
    /// </summary>
    internal static class RidingRules
    {
        public static bool Refuse(Humanoid user, Tameable tame)
        {
            ZNetView nview;
            if (user == null || user != Player.m_localPlayer || !TameState.IsManaged(tame, out nview))
            {
                return false;
            }

            string owner = TameState.GetOwner(nview.GetZDO());
            if (TameRules.MayUse(owner, Player.m_localPlayer.GetPlayerName()))
            {
                return false;
            }

            user.Message(MessageHud.MessageType.Center, TameCommands.BelongsToMessage(owner));

            return true;
        }
    }
}
