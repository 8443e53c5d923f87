// Stand-in for Xamarin.Essentials (not usable off Android): the Android activity hooks. Nothing is kept:
// the stand-in answers permissions from the environment, not from the activity. The parameters are loose
// (object, Array) so that this assembly needs no Android stand-in.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
