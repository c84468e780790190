// Stand-in for Android.Hardware.Camera2: the plain device has a back camera ("0") and a front
// camera ("1"). Opening one hands a camera device to the state callback; capture sessions are
// configured at once and repeat their request without producing frames (the recorder fed by a
// session writes an empty file; see Android.Media).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Hardware.Camera2.Params;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Hardware.Camera2
{
    public enum CameraTemplate { Preview = 1, StillCapture = 2, Record = 3 }
    public enum CameraError { CameraInUse = 1, MaxCamerasInUse = 2, CameraDisabled = 3, CameraDevice = 4, CameraService = 5 }
    public enum LensFacing { Front = 0, Back = 1, External = 2 }
    public enum ControlMode { Off = 0, Auto = 1 }
    public enum ControlAEMode { Off = 0, On = 1, OnAutoFlash = 2 }
    public enum ControlAFMode { Off = 0, Auto = 1, ContinuousVideo = 3 }

    public class CameraAccessException : AndroidException
    {
        public CameraAccessException(string message)
            : base(message)
        {
        }
    }

    internal static class CameraCallbacks
    {
        /// <summary>Runs a callback on the handler's thread, or on another thread when there is none.</summary>
        public static void Deliver(Handler handler, Action callback)
        {
            if (handler == null || !handler.Post(callback))
            {
                Task.Run(callback);
            }
        }
    }

    public class CameraManager : Java.Lang.Object
    {
        private static readonly string[] CameraIds = { "0", "1" };

        public string[] GetCameraIdList() => (string[])CameraIds.Clone();

        public CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            if (!CameraIds.Contains(cameraId))
            {
                throw new Java.Lang.IllegalArgumentException("Unknown camera id " + cameraId);
            }
            return new CameraCharacteristics(cameraId == "1" ? LensFacing.Front : LensFacing.Back);
        }

        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            if (!CameraIds.Contains(cameraId))
            {
                throw new Java.Lang.IllegalArgumentException("Unknown camera id " + cameraId);
            }
            var device = new CameraDevice(cameraId);
            CameraCallbacks.Deliver(handler, () => callback.OnOpened(device));
        }
    }

    public sealed class CameraCharacteristics : Java.Lang.Object
    {
        public static readonly Key LensFacing = new Key("android.lens.facing");
        public static readonly Key ScalerStreamConfigurationMap = new Key("android.scaler.streamConfigurationMap");
        public static readonly Key ControlAeAvailableTargetFpsRanges = new Key("android.control.aeAvailableTargetFpsRanges");

        private readonly Camera2.LensFacing _facing;

        internal CameraCharacteristics(Camera2.LensFacing facing) => _facing = facing;

        public Java.Lang.Object Get(Key key)
        {
            if (key == LensFacing)
            {
                return new Java.Lang.Integer((int)_facing);
            }
            if (key == ScalerStreamConfigurationMap)
            {
                return new StreamConfigurationMap();
            }
            if (key == ControlAeAvailableTargetFpsRanges)
            {
                return new Java.Lang.JavaArray(new[]
                {
                    new Android.Util.Range(new Java.Lang.Integer(15), new Java.Lang.Integer(15)),
                    new Android.Util.Range(new Java.Lang.Integer(15), new Java.Lang.Integer(30)),
                    new Android.Util.Range(new Java.Lang.Integer(30), new Java.Lang.Integer(30)),
                });
            }
            return null;
        }

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name) => Name = name;

            public string Name { get; }
        }
    }

    public class CameraDevice : Java.Lang.Object
    {
        internal CameraDevice(string id) => Id = id;

        public string Id { get; }

        public bool IsClosed { get; private set; }

        public void Close() => IsClosed = true;

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType)
        {
            EnsureOpen();
            return new CaptureRequest.Builder(templateType);
        }

        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            EnsureOpen();
            var session = new CameraCaptureSession(this, outputs.ToList());
            if (outputs.Any(surface => !surface.IsValid))
            {
                CameraCallbacks.Deliver(handler, () => callback.OnConfigureFailed(session));
                return;
            }
            CameraCallbacks.Deliver(handler, () => callback.OnConfigured(session));
        }

        private void EnsureOpen()
        {
            if (IsClosed)
            {
                throw new CameraAccessException("CAMERA_DISCONNECTED: the camera device has been closed");
            }
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);
            public abstract void OnDisconnected(CameraDevice camera);
            public abstract void OnError(CameraDevice camera, CameraError error);
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        private int _sequence;

        internal CameraCaptureSession(CameraDevice device, IReadOnlyList<Surface> outputs)
        {
            Device = device;
            Outputs = outputs;
        }

        public CameraDevice Device { get; }

        public IReadOnlyList<Surface> Outputs { get; }

        /// <summary>The request the session keeps repeating, if any.</summary>
        public CaptureRequest RepeatingRequest { get; private set; }

        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            if (Device.IsClosed)
            {
                throw new CameraAccessException("CAMERA_DISCONNECTED: the camera device has been closed");
            }
            RepeatingRequest = request;
            return ++_sequence;
        }

        public void Close() => RepeatingRequest = null;

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);
            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
        }
    }

    public sealed class CaptureRequest : Java.Lang.Object
    {
        public static readonly Key ControlMode = new Key("android.control.mode");
        public static readonly Key ControlAeMode = new Key("android.control.aeMode");
        public static readonly Key ControlAfMode = new Key("android.control.afMode");
        public static readonly Key ControlAeTargetFpsRange = new Key("android.control.aeTargetFpsRange");

        private CaptureRequest(CameraTemplate template, IReadOnlyList<Surface> targets, IReadOnlyDictionary<Key, Java.Lang.Object> values)
        {
            Template = template;
            Targets = targets;
            Values = values;
        }

        public CameraTemplate Template { get; }
        public IReadOnlyList<Surface> Targets { get; }
        public IReadOnlyDictionary<Key, Java.Lang.Object> Values { get; }

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name) => Name = name;

            public string Name { get; }
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly CameraTemplate _template;
            private readonly List<Surface> _targets = new List<Surface>();
            private readonly Dictionary<Key, Java.Lang.Object> _values = new Dictionary<Key, Java.Lang.Object>();

            internal Builder(CameraTemplate template) => _template = template;

            public void AddTarget(Surface outputTarget) => _targets.Add(outputTarget);

            public void Set(Key key, Java.Lang.Object value) => _values[key] = value;

            public CaptureRequest Build() =>
                new CaptureRequest(_template, _targets.ToList(), new Dictionary<Key, Java.Lang.Object>(_values));
        }
    }
}

namespace Android.Hardware.Camera2.Params
{
    public sealed class StreamConfigurationMap : Java.Lang.Object
    {
        /// <summary>The sizes the cameras can deliver to any output class.</summary>
        public Size[] GetOutputSizes(Java.Lang.Class klass) => new[]
        {
            new Size(1920, 1080),
            new Size(1280, 720),
            new Size(800, 600),
            new Size(640, 480),
            new Size(320, 240),
        };
    }
}
