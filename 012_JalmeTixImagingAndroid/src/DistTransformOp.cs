using System;

using Android.Renderscripts;
using Android.Runtime;
using Java.Nio;

namespace JalmeTix.Imaging.Android
{
    /// <summary>
    /// Binds to an existing Java class; DoNotGenerateAcw stops a Java wrapper from being generated
    /// for it.
    /// </summary>
    [Register("com/jalmetix/distancetransform/DistanceTransformOp", DoNotGenerateAcw = true)]
    public class DistTransformOp : Java.Lang.Object
    {
        [Register(".ctor", "(Landroid/renderscript/RenderScript;II)V", "")]
        public DistTransformOp(RenderScript rs, int w, int h)
            : base((IntPtr)0, JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero handle means the Java object already exists and is being wrapped.
            if (Handle != IntPtr.Zero)
                return;

            // Subclasses are created through JNIEnv.CreateInstance so their own Java type is
            // built.
            if (GetType() != typeof(RsImageOp))
            {
                SetHandle(JNIEnv.CreateInstance(GetType(), "(Landroid/renderscript/RenderScript;II)V", new JValue(rs), new JValue(w), new JValue(h)), JniHandleOwnership.TransferLocalRef);
                return;
            }

            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/renderscript/RenderScript;II)V");
            SetHandle(JNIEnv.NewObject(class_ref, id_ctor, new JValue(rs), new JValue(w), new JValue(h)), JniHandleOwnership.TransferLocalRef);
            GC.KeepAlive(rs);
        }

        static IntPtr class_ref = JNIEnv.FindClass("com/jalmetix/distancetransform/DistanceTransformOp");

        static IntPtr id_ctor;

        /// <summary>
        /// The method ID is looked up on every call and not cached.
        /// </summary>
        public void DistanceTransform(Java.Nio.IntBuffer edgeBuffer)
        {
            var id_distanceTransform_Ljava_nio_IntBuffer_ = JNIEnv.GetMethodID(class_ref, "distanceTransform", "(Ljava/nio/IntBuffer;)V");
            JNIEnv.CallVoidMethod(Handle, id_distanceTransform_Ljava_nio_IntBuffer_, new JValue(edgeBuffer));
        }

        public IntBuffer GetDistTransformBuffer()
        {
            var id_getDistMapBuffer = JNIEnv.GetMethodID(class_ref, "getDistMapBuffer", "()Ljava/nio/IntBuffer;");
            // TransferLocalRef hands the JNI local reference to the returned wrapper.
            return Java.Lang.Object.GetObject<Java.Nio.IntBuffer>(JNIEnv.CallObjectMethod(Handle, id_getDistMapBuffer), JniHandleOwnership.TransferLocalRef);
        }
    }
}
