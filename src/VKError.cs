/// <summary>
/// Holds the details of a failed VK request as public fields. apiError can nest another VKError.
/// </summary>
public class VKError
{
  public string httpError;
  public VKError apiError;
  public VKRequest request;
  public int    errorCode;
  public string errorCodeName;
  public string errorMessage;
  public string errorReason;
  public string captchaSid;
  public string captchaImg;
  public string redirectUri;
}
