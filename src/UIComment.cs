/*
 * The level comments window. The map state gives it its own blur and closing sound; nothing in
 * the game opens it yet, so it has no behaviour of its own.
 */
public class UIComment : UIWindow
{
}
