/*
 * Lists the three base data sources, and each numeric value indexes AllSourceType in
 * SettingViewModel.
 */
namespace RTKBase
{
    public enum RTKBaseSourceType
    {
        CORS = 0,
        COM = 1,
        WIFI = 2,
    }
}
