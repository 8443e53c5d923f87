using System;
using Android.Runtime;

namespace JalmeTix.Imaging.Android
{
    // Metadata.xml XPath class reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']"
    [global::Android.Runtime.Register("com/jalmetix/lmndk/LMNDK", DoNotGenerateAcw=true)]
    public class LMNDKOp : global::Java.Lang.Object
    {

        static IntPtr id_ctor;

        static IntPtr class_ref = JNIEnv.FindClass("com/jalmetix/lmndk/LMNDK");

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/constructor[@name='LMNDK' and count(parameter)=0]"
        [global::Android.Runtime.Register(".ctor", "()V", "")]
        public unsafe LMNDKOp() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;

            if (GetType () != typeof (LMNDKOp)) {
                SetHandle (global::Android.Runtime.JNIEnv.CreateInstance (GetType (), "()V", new JValue [0]), JniHandleOwnership.TransferLocalRef);
                return;
            }

            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
            SetHandle (global::Android.Runtime.JNIEnv.NewObject (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='initiateLM' and count(parameter)=6 and parameter[1][@type='int'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='int'] and parameter[4][@type='int'] and parameter[5][@type='int'] and parameter[6][@type='double']]"
        public unsafe void Initiate(int numParam, global::Java.Nio.DoubleBuffer dataPtsBuffer, int dataOffset, int width, int height, double argChi2)
        {
            IntPtr native_initiateLM = JNIEnv.GetMethodID(class_ref, "initiateLM", "(ILjava/nio/DoubleBuffer;IIID)V");
            JNIEnv.CallVoidMethod(this.Handle, native_initiateLM, new JValue(numParam), new JValue(dataPtsBuffer), new JValue(dataOffset), new JValue(width), new JValue(height), new JValue(argChi2));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='iterateLM' and count(parameter)=2 and parameter[1][@type='java.nio.IntBuffer'] and parameter[2][@type='java.nio.DoubleBuffer']]"
        public unsafe void Iterate(global::Java.Nio.IntBuffer distMapBuffer, global::Java.Nio.DoubleBuffer parametersBuffer)
        {
            IntPtr native_iterateLM = JNIEnv.GetMethodID(class_ref, "iterateLM", "(Ljava/nio/IntBuffer;Ljava/nio/DoubleBuffer;)V");
            JNIEnv.CallVoidMethod(this.Handle, native_iterateLM, new JValue(distMapBuffer), new JValue(parametersBuffer));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAinitiateLM' and count(parameter)=7 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='java.nio.FloatBuffer'] and parameter[4][@type='java.nio.DoubleBuffer'] and parameter[5][@type='int'] and parameter[6][@type='int'] and parameter[7][@type='int']]"
        public unsafe void MFAInitiate(int nProfile, int nParams, global::Java.Nio.FloatBuffer maskBuffer, global::Java.Nio.DoubleBuffer weights, int rowProfModel, int colProfModel, int mode)
        {
            IntPtr native_MFAinitiateLM = JNIEnv.GetMethodID(class_ref, "MFAinitiateLM", "(IILjava/nio/FloatBuffer;Ljava/nio/DoubleBuffer;III)V");
            JNIEnv.CallVoidMethod(this.Handle, native_MFAinitiateLM, new JValue(nProfile), new JValue(nParams), new JValue(maskBuffer), new JValue(weights), new JValue(rowProfModel), new JValue(colProfModel), new JValue(mode));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetValues' and count(parameter)=1 and parameter[1][@type='java.nio.FloatBuffer']]"
        public unsafe void MFASetValues(global::Java.Nio.FloatBuffer modelValues)
        {
            IntPtr native_MFAsetValues = JNIEnv.GetMethodID(class_ref, "MFAsetValues", "(Ljava/nio/FloatBuffer;)V");
            JNIEnv.CallVoidMethod(this.Handle, native_MFAsetValues, new JValue(modelValues));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetProfiles' and count(parameter)=1 and parameter[1][@type='java.nio.FloatBuffer']]"
        public unsafe void MFASetProfiles(global::Java.Nio.FloatBuffer modelProfiles)
        {
            IntPtr native_MFAsetProfiles = JNIEnv.GetMethodID(class_ref, "MFAsetProfiles", "(Ljava/nio/FloatBuffer;)V");
            JNIEnv.CallVoidMethod(this.Handle, native_MFAsetProfiles, new JValue(modelProfiles));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetVariances' and count(parameter)=1 and parameter[1][@type='java.nio.FloatBuffer']]"
        public unsafe void MFASetVariances(global::Java.Nio.FloatBuffer modelVariances)
        {
            IntPtr native_MFAsetVariances = JNIEnv.GetMethodID(class_ref, "MFAsetVariances", "(Ljava/nio/FloatBuffer;)V");
            JNIEnv.CallVoidMethod(this.Handle, native_MFAsetVariances, new JValue(modelVariances));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetLinearModeFitData' and count(parameter)=2 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer']]"
        public unsafe void MFASetLinearModeFitData(global::Java.Nio.DoubleBuffer fit0, global::Java.Nio.DoubleBuffer fit1)
        {
            IntPtr native_MFAsetLinearModeFitData = JNIEnv.GetMethodID(class_ref, "MFAsetLinearModeFitData", "(Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;)V");
            JNIEnv.CallVoidMethod(this.Handle, native_MFAsetLinearModeFitData, new JValue(fit0), new JValue(fit1));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAiterateLM' and count(parameter)=2 and parameter[1][@type='java.nio.FloatBuffer'] and parameter[2][@type='java.nio.DoubleBuffer']]"
        public unsafe bool MFAIterate(global::Java.Nio.FloatBuffer profileBuffer, global::Java.Nio.DoubleBuffer parametersBuffer)
        {
            IntPtr native_MFAiterateLM = JNIEnv.GetMethodID(class_ref, "MFAiterateLM", "(Ljava/nio/FloatBuffer;Ljava/nio/DoubleBuffer;)Z");
            return JNIEnv.CallBooleanMethod(this.Handle, native_MFAiterateLM, new JValue(profileBuffer), new JValue(parametersBuffer));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAinterpolateProfile' and count(parameter)=3 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='java.nio.DoubleBuffer']]"
        public unsafe void MFAInterpolateProfile(global::Java.Nio.DoubleBuffer paramsBuffer, global::Java.Nio.DoubleBuffer fitProfileBuffer, global::Java.Nio.DoubleBuffer fitErrorBuffer)
        {
            IntPtr native_MFAinterpolateProfile = JNIEnv.GetMethodID(class_ref, "MFAinterpolateProfile", "(Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;)V");
            JNIEnv.CallVoidMethod(this.Handle, native_MFAinterpolateProfile, new JValue(paramsBuffer), new JValue(fitProfileBuffer), new JValue(fitErrorBuffer));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='alignprofile' and count(parameter)=5 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='java.nio.DoubleBuffer'] and parameter[4][@type='int'] and parameter[5][@type='double']]"
        public unsafe bool AlignProfile(global::Java.Nio.DoubleBuffer profileBuffer, global::Java.Nio.DoubleBuffer referenceBuffer, global::Java.Nio.DoubleBuffer alignedBuffer, int size, double dx)
        {
            IntPtr native_alignprofile = JNIEnv.GetMethodID(class_ref, "alignprofile", "(Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;ID)Z");
            return JNIEnv.CallBooleanMethod(this.Handle, native_alignprofile, new JValue(profileBuffer), new JValue(referenceBuffer), new JValue(alignedBuffer), new JValue(size), new JValue(dx));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='getdx' and count(parameter)=0]"
        public unsafe double GetAlignProfileDeltaX()
        {
            IntPtr native_getdx = JNIEnv.GetMethodID(class_ref, "getdx", "()D");
            return JNIEnv.CallDoubleMethod(this.Handle, native_getdx);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='fitGaussian' and count(parameter)=5 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='int'] and parameter[3][@type='java.nio.DoubleBuffer'] and parameter[4][@type='int'] and parameter[5][@type='boolean']]"
        public unsafe bool FitGaussian(global::Java.Nio.DoubleBuffer signalBuffer, int signalSize, global::Java.Nio.DoubleBuffer paramsBuffer, int paramsSize, bool offset)
        {
            IntPtr native_fitGaussian = JNIEnv.GetMethodID(class_ref, "fitGaussian", "(Ljava/nio/DoubleBuffer;ILjava/nio/DoubleBuffer;IZ)Z");
            return JNIEnv.CallBooleanMethod(this.Handle, native_fitGaussian, new JValue(signalBuffer), new JValue(signalSize), new JValue(paramsBuffer), new JValue(paramsSize), new JValue(offset));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='fitBaseline' and count(parameter)=6 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='java.nio.DoubleBuffer'] and parameter[4][@type='java.nio.DoubleBuffer'] and parameter[5][@type='int'] and parameter[6][@type='int']]"
        public unsafe bool FitBaseline(global::Java.Nio.DoubleBuffer parameters, global::Java.Nio.DoubleBuffer dataX, global::Java.Nio.DoubleBuffer dataY, global::Java.Nio.DoubleBuffer resFitParams, int nData, int order)
        {
            IntPtr native_fitBaseline = JNIEnv.GetMethodID(class_ref, "fitBaseline", "(Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;Ljava/nio/DoubleBuffer;II)Z");
            return JNIEnv.CallBooleanMethod(this.Handle, native_fitBaseline, new JValue(parameters), new JValue(dataX), new JValue(dataY), new JValue(resFitParams), new JValue(nData), new JValue(order));
        }

    }
}
