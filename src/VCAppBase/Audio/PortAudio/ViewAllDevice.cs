/*
 * Builds a debug panel of device cards from PaStreamOrg's input and output device lists and lets
 * F1 show or hide it. For each device, Start instantiates the Obj prefab and fills its child Text
 * named "DeviceText" with a running number and the device name. It fills the child named
 * "InfoText" with channel count, low and high latency and default sample rate, then places the
 * card under the input or output container. The panel is hidden at the end of Start, matching
 * _isEnabled's initial false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    public class ViewAllDevice : MonoBehaviour
    {
        public GameObject UiPanel;
        public GameObject InDevContaner;
        public GameObject OutDevContaner;

        public GameObject Obj;
        private bool _isEnabled;
        // Start is called before the first frame update

        private void Start()
        {
            // Counts placed cards, not devices. A card missing either Text is skipped before i
            // advances, so labels and positions have no gaps, and the shown number is the card
            // index rather than the PortAudio id.
            int i = 0;
            foreach (var device in PaStreamOrg.InDevices)
            {
                var g = Instantiate(Obj);
                var texts = g.GetComponentsInChildren<Text>();
                var mainDevText = texts.FirstOrDefault(x => x.name == "DeviceText");
                if (mainDevText == null)
                    continue;

                var infoText = texts.FirstOrDefault(x => x.name == "InfoText");
                if (infoText == null)
                    continue;

                mainDevText.text = i.ToString() + ": " + device.Name;

                string infoString = "Max In ch:    " + device.InChNum + "\n";
                // Latencies are PortAudio values in seconds, shown with three decimals.
                infoString += "Low Latency:  " + device.LowInLatency.ToString("F3") + "\n";
                infoString += "High Latency: " + device.HighInLatency.ToString("F3") + "\n";
                infoString += "Default rate: " + device.DefaultSampleRate;
                infoText.text = infoString;

                g.transform.SetParent(InDevContaner.transform);
                var rect = g.GetComponent<RectTransform>();
                // Cards line up left to right by their own width. For example, a width of 200 puts
                // them at x 0, 200, 400.
                rect.anchoredPosition = new Vector3(rect.sizeDelta.x * i, 0);
                // SetParent keeps the world transform, so the local scale can change under a
                // scaled canvas. It is reset to 1 here.
                g.transform.localScale = new Vector3(1, 1, 1);

                i++;
            }

            // Restarts the count so output cards begin at x 0 in their own container.
            i = 0;
            foreach (var device in PaStreamOrg.OutDevices)
            {
                var g = Instantiate(Obj);
                var texts = g.GetComponentsInChildren<Text>();
                var mainDevText = texts.FirstOrDefault(x => x.name == "DeviceText");
                if (mainDevText == null)
                    continue;

                var infoText = texts.FirstOrDefault(x => x.name == "InfoText");
                if (infoText == null)
                    continue;

                mainDevText.text = i.ToString() + ": " + device.Name;

                string infoString = "Max Out ch:    " + device.OutChNum + "\n";
                infoString += "Low Latency:  " + device.LowOutLatency.ToString("F3") + "\n";
                infoString += "High Latency: " + device.HighOutLatency.ToString("F3") + "\n";
                infoString += "Default rate: " + device.DefaultSampleRate;
                infoText.text = infoString;

                g.transform.SetParent(OutDevContaner.transform);
                var rect = g.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector3(rect.sizeDelta.x * i, 0);
                g.transform.localScale = new Vector3(1, 1, 1);

                i++;
            }

            UiPanel.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // Each F1 press flips the panel and _isEnabled together, keeping them in step.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                if (_isEnabled)
                    UiPanel.SetActive(false);
                else
                    UiPanel.SetActive(true);

                _isEnabled = !_isEnabled;
            }
        }
    }
}
