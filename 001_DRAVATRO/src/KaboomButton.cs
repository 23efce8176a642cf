/// <summary>
/// The cabinet buttons as the board classes report them, one value for each press and each
/// release. KaboomManager.GetKaboomButtonShortName matches on the names ("operator", "down", "up",
/// "select"), so they keep the BUTTON_<KEY>_<PRESS|RELEASE> form.
/// </summary>
public class KaboomButton
{
    public enum Button
    {
        BUTTON_OPERATOR_PRESS,
        BUTTON_OPERATOR_RELEASE,
        BUTTON_DOWN_PRESS,
        BUTTON_DOWN_RELEASE,
        BUTTON_UP_PRESS,
        BUTTON_UP_RELEASE,
        BUTTON_SELECT_PRESS,
        BUTTON_SELECT_RELEASE
    }
}
