// Stand-in for Mono.Android (the Android host): the platform version the app checks before it uses
// notification channels and the notifications permission. The device runs API level 33 (Android
// 13) unless DEVICE_SDK_INT names another.
using System;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                get
                {
                    var text = System.Environment.GetEnvironmentVariable("DEVICE_SDK_INT");
                    return int.TryParse(text, out var level) ? (BuildVersionCodes)level : BuildVersionCodes.Tiramisu;
                }
            }
        }
    }
}
