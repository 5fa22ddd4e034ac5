/*
 * Message keys passed to UserInterface.Translate, with implicit values from 0.
 */
namespace FidelityCardMobileLibrary.UI
{
    public enum Msg
    {
        AccessInProgress,
        NoInternetConnection,
        PassworDoesntMatch
    }
}
