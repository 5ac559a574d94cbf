/*
 * Declares six conference page route values, numbered 0 to 5 in order.
 */
namespace FenmeVex.ViewModel
{
    public enum ConfPageRoute
    {
        ConfAddPage,
        ConfLaunchPage,
        ConfHostPage,
        ConfLivePage,
        ConfMeetingPage,
        ConfMySchedulePage
    }
}
