/*
 * Signature for menu tap handlers: the sender and the tapped item's text.
 */
namespace GameFramework
{
    public delegate void ClicDelegate(object sender, string cmdArg);
}
