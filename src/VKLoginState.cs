/// <summary>
/// Login state holder. A new VKLoginState starts as Unknown.
/// </summary>
public enum VKLoginStateType {
    Unknown,
    LoggedIn,
    NotLoggedIn
}

public class VKLoginState {
    public VKLoginStateType loginState = VKLoginStateType.Unknown;
}
