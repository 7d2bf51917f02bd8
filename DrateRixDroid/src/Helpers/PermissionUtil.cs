using Android.Content.PM;

namespace DrateRix.Droid.Helpers
{
    public abstract class PermissionUtil
    {
        /// <summary>
        /// An empty result array counts as not granted. This happens, for example, when the
        /// permission request is interrupted.
        /// </summary>
        public static bool VerifyPermissions(Permission[] grantResults)
        {
            // At least one result must be checked.
            if (grantResults.Length < 1)
            {
                return false;
            }

            // Verify that each required permission has been granted, otherwise return false.
            foreach (Permission result in grantResults)
            {
                if (result != Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
