/*
 * Base settings row for linking an external account: subclasses supply the platform check, the
 * controller and the link and unlink actions. This base wires both buttons on enable and drops
 * them on disable. It shows either the link button with the network description, or the unlink
 * button with the user name and id.
 */
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public abstract class BaseSettingsAccountUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _networkDesc;

    [SerializeField]
    private TextMeshProUGUI _userNameText;
    
    [SerializeField] 
    private TextMeshProUGUI _userIdText;
    
    [SerializeField] 
    private Button _linkButton;
    
    [SerializeField] 
    private Button _unlinkButton;

    protected abstract bool IsPlatformEnabled();
    protected abstract void OnLinkButtonClick();
    protected abstract void OnUnlinkButtonClick();

    protected abstract IAccountController GetAccountController();

    private void OnEnable()
    {
        // A disabled platform hides the whole row and returns before any listener is added.
        if (!IsPlatformEnabled())
        {
            gameObject.SetActive(false);
            return;
        }

        _linkButton.onClick.AddListener(OnLinkButtonClick);
        _unlinkButton.onClick.AddListener(() =>
        {
            // The unlink action runs only after SettingsAccountUIHelper.CheckRemoveLastAccount
            // passes; the link button has no such guard.
            if (!SettingsAccountUIHelper.CheckRemoveLastAccount())
                return;
            
            OnUnlinkButtonClick();
        });
        
        UpdateUIState();
    }

    private void OnDisable()
    {
        // RemoveAllListeners drops the runtime listeners added in OnEnable, so each enable and
        // disable cycle leaves one listener per button instead of stacking them.
        _linkButton.onClick.RemoveAllListeners();
        _unlinkButton.onClick.RemoveAllListeners();
    }

    protected void UpdateUIState()
    {
        var controller = GetAccountController();
        var isLinked = controller.IsLinked();

        _linkButton.gameObject.SetActive(!isLinked);
        _unlinkButton.gameObject.SetActive(isLinked);

        _networkDesc.gameObject.SetActive(!isLinked);
        _userNameText.gameObject.SetActive(isLinked);
        _userIdText.gameObject.SetActive(isLinked);

        if (isLinked)
        {
            // A null name or id from the controller is shown as empty text.
            _userNameText.text = controller.GetUserName() ?? string.Empty;
            _userIdText.text = controller.GetUserId() ?? string.Empty;
        }
    }
}
