using System.Collections;
using UnityEngine;

/// <summary>
/// Exit pop up utils.
/// </summary>
public class ExitPopUpUtils : MonoBehaviour
{
    [SerializeField]
    private MainDialog pauseDialogRate;
    [SerializeField]
    private MainDialog rateDialog;

    /// <summary>
    /// Shows the exit pop ups.
    /// </summary>
    public void ShowExitPopUps()
    {
        // The rate dialog appears once ever; afterwards, or if a dialog is already open, back
        // exits the app.
        if(!DataManager.HasRateFlag() && !pauseDialogRate.gameObject.activeInHierarchy && !rateDialog.gameObject.activeInHierarchy)
        {
            // The flag is set before showing, so dismissing the dialog still counts as asked.
            DataManager.SetRateFlag(true);
            pauseDialogRate.ShowDialog();
        }
        else
        {
            ExipApp();
        }
    }

    /// <summary>
    /// Shows the and exit dismiss.
    /// </summary>
    public void ShowAndExitDismiss()
    {
        if(pauseDialogRate.gameObject.activeInHierarchy)
        {
            pauseDialogRate.DismissDialog();
        }

        if (rateDialog.gameObject.activeInHierarchy)
        {
            rateDialog.DismissDialog();
        }

        rateDialog.gameObject.SetActive(false);
        pauseDialogRate.gameObject.SetActive(false);

        IABHandler.Instance.CheckShowInterstitial();
    }

    /// <summary>
    /// Dismisses the show rate.
    /// </summary>
    public void DismissShowRate()
    {
         rateDialog.ShowDialog();
         pauseDialogRate.DismissDialog();
    }
    
    /// <summary>
    /// Exips the app.
    /// </summary>
    public void ExipApp()
    {
        Application.Quit();
    }

    /// <summary>
    /// Shows the market.
    /// </summary>
    public void ShowMarket()
    {
        if (rateDialog.gameObject.activeInHierarchy)
        {
            rateDialog.DismissDialog();
        }

        Application.OpenURL("market://details?id=" + Application.identifier);
        StartCoroutine ("ExitCoroutine");   
    }

    /// <summary>
    /// Leaves the app once the market page has been opened.
    /// </summary>
    private IEnumerator ExitCoroutine()
    {
        yield return null;
        ExipApp();
    }
}
