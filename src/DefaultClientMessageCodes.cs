/// <summary>
/// Ids of the server messages the client answers with its own popups ("idMessage" of an error,
/// text "PopupSystem.ErrorMessage.{id}").
/// </summary>
public enum DefaultClientMessageCodes
{
    NOT_ENOUGH_COINS = 2,
    NOT_ENOUGH_CREDITS = 15,
    GENERIC = 27
}

public static class DefaultClientMessageCodesExt
{
    public static int ToInt(this DefaultClientMessageCodes code)
    {
        return (int)code;
    }
}
