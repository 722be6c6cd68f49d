// Stand-in for the UI soft mask add-on: a component that is only switched on and off.
namespace Coffee.UISoftMask
{
    public class SoftMask : UnityEngine.Behaviour
    {
    }
}
