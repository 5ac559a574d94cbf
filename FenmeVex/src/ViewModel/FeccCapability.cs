/*
 * Declares capability values as single bits from 2 through 16, with 0 meaning none, so they can be
 * combined.
 */
namespace FenmeVex.ViewModel
{
    public enum FeccCapability
    {
        FECC_CAP_NONE = 0,
        FECC_CAP_HORIZONTAL = 2,
        FECC_CAP_VERTICAL = 4,
        FECC_CAP_FRONT_BACK = 8,
        FECC_CAP_ZOOM = 16,
        /// <summary>
        /// Combined values are bitwise ORs, so this is 2|4 = 6 and the next is 2|4|16 = 22.
        /// </summary>
        FECC_CAP_HORIZONTAL_VERTICAL = FECC_CAP_HORIZONTAL | FECC_CAP_VERTICAL,
        FECC_CAP_HVZ = FECC_CAP_HORIZONTAL | FECC_CAP_VERTICAL | FECC_CAP_ZOOM
    }
}
