/*
 * What HudManager.PlayFlyEffect flies to the HUD.
 */
public enum HudFlyEffect
{
    Gold,
    PetPoint
}
