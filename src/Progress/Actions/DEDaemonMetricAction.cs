/*
 * Records one increment of the configured daemon metric through the daemon data controller, then
 * yields a WaitForEndOfFrame. IsDebugIgnorable returns true for this action.
 */
using OS.Daemon;
using UnityEngine;

namespace Progress.Actions
{
    public class DEDaemonMetricAction : DEAction
    {
        [SerializeField] public DEDaemonMetric MetricParameter;
        public DEActionId ActionId => DEActionId.DaemonMetric;
        
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            DaemonSystemDataController.CaptureIncrementData(MetricParameter);
            yield return new WaitForEndOfFrame();
        }
    }
}
