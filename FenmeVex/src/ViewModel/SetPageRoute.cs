/*
 * Declares six settings page route values, numbered 0 to 5 in order.
 */
namespace FenmeVex.ViewModel
{
    public enum SetPageRoute
    {
        SetGereralPage,
        SetCloudPage,
        SetAudioPage,
        SetVideoPage,
        SetFeedbackPage,
        SetAboutPage
    }
}
