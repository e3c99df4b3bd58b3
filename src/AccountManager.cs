/*
 * Keeps one persistent object that holds the five social-platform account controllers, exposes
 * them and counts linked accounts. Awake claims the static instance and fills both the controller
 * fields and the shared list from each controller's own Instance. Start then hooks GameAccountInfo
 * packets, so each packet is handed to every controller in that list.
 */
using System.Collections.Generic;
using UnityEngine;

public class AccountManager: MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; any later copy destroys itself and leaves this unchanged.
    /// </summary>
    private static AccountManager instance;

    private VKAccountController _vkController;
    private TwitterAccountController _twitterController;
    private FacebookAccountController _facebookController;
    private AppleGameCenterAccountController _appleGameController;
    private GooglePlayAccountController _googlePlayController;

    /// <summary>
    /// Holds the same five controllers as the fields, in the order VK, Twitter, Facebook, Apple
    /// Game Center, Google Play. The packet hook in Start walks this list in that order.
    /// </summary>
    private readonly List<IAccountController> _allControllers = new List<IAccountController>();

    public VKAccountController VKController => _vkController;

    public TwitterAccountController TwitterController => _twitterController;

    public FacebookAccountController FacebookController => _facebookController;

    public AppleGameCenterAccountController AppleGameController => _appleGameController;

    public GooglePlayAccountController GooglePlayController => _googlePlayController;

    public static AccountManager Instance => instance;

    void Awake()
    {
        if (instance != null)
        {
            // A second manager removes its whole GameObject and returns before InitControllers, so
            // only the surviving instance fills its list.
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Keeps this manager, and the packet hook added in Start, alive across scene loads.
        DontDestroyOnLoad(this);
    
        InitControllers();
    } //———————————————————

    private void Start()
    {
        // Start runs after Awake, so the list is already full when packets arrive. Each
        // GameAccountInfo packet reaches every controller's LoadLastSession.
        NetworkManager.Instance.AddPacketHook(typeof(GameAccountInfo), packet =>
        {
            _allControllers.ForEach(c => c.LoadLastSession((GameAccountInfo)packet));
        });
    } //———————————————————

    private void InitControllers()
    {
        _vkController = VKAccountController.Instance;
        _twitterController = TwitterAccountController.Instance;
        _facebookController = FacebookAccountController.Instance;
        _appleGameController = AppleGameCenterAccountController.Instance;
        _googlePlayController = GooglePlayAccountController.Instance;
        
        _allControllers.Add(_vkController);
        _allControllers.Add(_twitterController);
        _allControllers.Add(_facebookController);
        _allControllers.Add(_appleGameController);
        _allControllers.Add(_googlePlayController);
    } //———————————————————

    public void AuthenticateDefault()
    {
        
    } //———————————————————
    
    // GETTERS
    
    public TwitterAccountController GetTwitterController() => _twitterController;

    public VKAccountController GetVKController() => _vkController;

    public FacebookAccountController GetFacebookController() => _facebookController;

    public AppleGameCenterAccountController GetAppleGameCenterController() => _appleGameController;

    public GooglePlayAccountController GetGooglePlayController() => _googlePlayController;
    
    public int GetLinkTotal()
    {
        int total = 0;
        // Counts linked platforms whether or not each is enabled, so the result ranges from 0 to
        // 5.
        if (_vkController.IsLinked())
            total++;
        if(_twitterController.IsLinked())
            total++;
        if(_facebookController.IsLinked())
            total++;
        if(_appleGameController.IsLinked())
            total++;
        if(_googlePlayController.IsLinked())
            total++;

        return total;
    }
    
    public int GetActiveLinkTotal()
    {
        int total = 0;
        // A platform counts only when it is both enabled and linked, and && skips IsLinked for
        // disabled ones. Example: VK and Facebook linked with Facebook disabled gives 2 from
        // GetLinkTotal but 1 here.
        if (_vkController.IsPlatformEnabled() && _vkController.IsLinked())
            total++;
        if(_twitterController.IsPlatformEnabled() && _twitterController.IsLinked())
            total++;
        if(_facebookController.IsPlatformEnabled() && _facebookController.IsLinked())
            total++;
        if(_appleGameController.IsPlatformEnabled() && _appleGameController.IsLinked())
            total++;
        if(_googlePlayController.IsPlatformEnabled() && _googlePlayController.IsLinked())
            total++;

        return total;
    }
}
