/*
 * Declares eight device type values, with EDTUnknown last at value 7.
 */
namespace FenmeVex.ViewModel
{
    public enum EDeviceType
    {
        EDTGalvelio,
        EDTCloudMeetingRoom,
        EDTGroup,
        EDTH323,
        EDTBRUCE,
        EDTTVBOX,
        EDTAPP,
        EDTUnknown
    }
}
