/*
 * Switches the account settings screen between the accounts list and a progress panel showing a
 * message. The static methods act on the instance set by the latest Awake, so one must have run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsAccountUI : MonoBehaviour
{
    public enum PanelType { ACCOUNTS, PROCCESS }

    private static SettingsAccountUI instance;

    public Transform panelAccounts;
    public Transform panelProccess;
    public Text progressText;

    private void Awake()
    {
        instance = this;
    }

    public static void ActivateProccessPanel(string msg)
    {
        instance.progressText.text = msg;
        instance.ActivatePanel(PanelType.PROCCESS);
    }

    public static void ActivateMainPanel()
    {
        instance.ActivatePanel(PanelType.ACCOUNTS);
    }

    /// <summary>
    /// Both panels are hidden first, so only the chosen one is visible afterwards.
    /// </summary>
    private void ActivatePanel(PanelType panelType)
    {
        panelAccounts.gameObject.SetActive(false);
        panelProccess.gameObject.SetActive(false);

        switch (panelType)
        {
            case PanelType.ACCOUNTS:
                panelAccounts.gameObject.SetActive(true);
                break;
            case PanelType.PROCCESS:
                panelProccess.gameObject.SetActive(true);
                break;
        }
    }
}
