/*
 * Integer codes that classify file-system objects by kind; FSOT_UNKNOWN is 0, the default of an
 * unset field of this enum.
 */
namespace VelteZo
{
    public enum FileSysObjectType
    {
        FSOT_UNKNOWN = 0,
        FSOT_HOME_ROOT = 1,
        FSOT_HOME_FOLDER = 2,
        FSOT_HOME_FILE = 3,
        FSOT_TEAM_FOLDER = 4,
        FSOT_LOCAL_FOLDER = 5,
        FSOT_SHARE_FOLDER = 6,
        FSOT_SHARE_ROOT = 7,
        FSOT_SHARE_FILE = 8,
        FSOT_FILE = 9,
        FSOT_MOUNTED_FOLDER = 10
    };
}
