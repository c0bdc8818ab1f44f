/*
 * Shows a photosensitivity warning dialog when a serialized button is clicked. The dialog is built
 * from three localized strings and has one Ok button. Pressing Ok stores that the warning was
 * accepted and destroys the frame. The frame is kept in a field so the close handler can find it.
 */
using MenuHandling.DialogBoxes;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace ServicesAndManagers
{
    public class InfoPageManager : SingletonMonoBehaviour<InfoPageManager>
    {
        [SerializeField] private Button _photosensitivityWarningButton;

        [SerializeField] private LocalizedString _warningTitle;

        [SerializeField] private LocalizedString _warningSubTitle;

        [SerializeField] private LocalizedString _warningText;

        /// <summary>
        /// Set each time a dialog is spawned. A second click overwrites it, so Ok then destroys
        /// only the newest frame.
        /// </summary>
        private UIBuilderFrame dialogFrame;

        private void Start()
        {
            _photosensitivityWarningButton.onClick.AddListener(ShowPhotosensitivityWarningDialog);
        }

        private void ShowPhotosensitivityWarningDialog()
        {
            SpawnConfirmationDialog(_warningTitle, _warningSubTitle, _warningText);
        }

        private void SpawnConfirmationDialog(LocalizedString warningTitle, LocalizedString subTitle,
            LocalizedString warningText)
        {
            // The builder calls that follow add their content to the frame spawned here, so this
            // call must come first.
            dialogFrame = DialogBoxHandler.SpawnWarningUserAskDialogFrame();

            DialogBoxBuilder.SpawnTitle(warningTitle.GetLocalizedString());
            DialogBoxBuilder.SpawnHeader(subTitle.GetLocalizedString());
            DialogBoxBuilder.SpawnText(warningText.GetLocalizedString(), TextBaseType.XS);
            DialogBoxBuilder.SpawnSpacer(0);

            UIBuilderFrame buttonFrame = DialogBoxBuilder.SpawnButtonFrame();

            DialogBoxBuilder.AddButtonActive(buttonFrame, "Ok", CloseDialogFrame);
        }

        private void CloseDialogFrame()
        {
            // Acceptance is recorded before the frame is destroyed, so pressing Ok always saves
            // the setting.
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted, true);
            Destroy(dialogFrame.gameObject);
        }
    }
}
