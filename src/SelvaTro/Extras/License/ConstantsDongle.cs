/*
 * Defines fixed integer codes for a dongle check: one device identifier and four distinct status
 * values.
 */
namespace License
{
    public static class ConstantsDongle
    {
        public const int sentinelDevId = 1834;
        public const int dongleMissing = 2;
        public const int licenseExpired = 1;
        public const int dongleOK = 0;
        public const int versionLower = 3;
    }
}
