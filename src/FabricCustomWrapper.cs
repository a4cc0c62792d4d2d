/*
 * Sends crash data and logs to Crashlytics. The constructor creates two GameObjects at the origin,
 * one holding FabricInit and one holding CrashlyticsInit, so both plugins start as soon as this
 * wrapper is built. Every other method forwards directly to Crashlytics.
 */
using Fabric;
using Fabric.Crashlytics;
using Fabric.Internal;
using Fabric.Internal.Crashlytics;
using UnityEngine;


public class FabricCustomWrapper : IFabricWrapper {

    public FabricCustomWrapper() {
        var fabricObject = new GameObject("FabricA");
        fabricObject.AddComponent<FabricInit>();
        fabricObject.transform.localPosition = Vector3.zero;
        var fabricCrashlysticsObject = new GameObject("FabricB");
        fabricCrashlysticsObject.AddComponent<CrashlyticsInit>();
        fabricCrashlysticsObject.transform.localPosition = Vector3.zero;
    }

    public void RecordCustomException(string name, string reason, string stackTraceString) {
        Crashlytics.RecordCustomException(name, reason, stackTraceString);
    }

    public void Crash() {
        Crashlytics.Crash();
    }

    public void Log( string content ) {
        Crashlytics.Log( content );
    }

}
