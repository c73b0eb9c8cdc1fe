// Stand-in for the deltaDNA SDK's DeltaDNA.Messaging.PopupEventArgs (named by src/DeltaDNA/Messaging/IPopup.cs).
namespace DeltaDNA.Messaging
{
    public class PopupEventArgs : System.EventArgs { }
}
