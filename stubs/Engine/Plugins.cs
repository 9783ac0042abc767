// Small working replacements for the Unity plug-ins that the scripts use: Mgl.I18n (translations
// from Resources/Locales/en-US.json), UnityMainThreadDispatcher (runs queued coroutines on the main
// loop), Dobro.Text.RegularExpressions.TestEmail (e-mail check), and plain stand-ins for the rain
// effect (DigitalRuby.RainMaker) and the in-app billing plug-in (SIS), whose purchases always
// answer unpaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EngineHost;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Mgl
{
    public class I18n
    {
        private static I18n instance;
        private readonly JObject texts;

        private I18n(string json) { texts = JObject.Parse(json); }

        public static I18n Instance => instance ??= new I18n(Resources.Load<TextAsset>("Locales/en-US")?.text ?? "{}");

        /// <summary>The text of a key, or the key itself where the file has none.</summary>
        public string __(string key) => key != null && texts.TryGetValue(key, out JToken text) ? (string)text : key;
    }
}

namespace Dobro.Text.RegularExpressions
{
    public static class TestEmail
    {
        private static readonly Regex address = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$");

        public static bool IsEmail(string email) => email != null && email.Length <= 254 && address.IsMatch(email);
    }
}

namespace DigitalRuby.RainMaker
{
    /// <summary>Plain stand-in for the rain effect: it keeps the settings; nothing is drawn.</summary>
    public class BaseRainScript : MonoBehaviour
    {
        public float RainIntensity;
        public bool EnableWind;
    }
}

public class UnityMainThreadDispatcher
{
    private static readonly UnityMainThreadDispatcher dispatcher = new UnityMainThreadDispatcher();
    private static readonly Queue<IEnumerator> queue = new Queue<IEnumerator>();
    private static MonoBehaviour runner;

    public static UnityMainThreadDispatcher Instance() => dispatcher;

    /// <summary>Starts the coroutine on the main loop's next frame.</summary>
    public void Enqueue(IEnumerator action)
    {
        lock (queue) queue.Enqueue(action);
    }

    internal static void RunQueued()
    {
        List<IEnumerator> ready;
        lock (queue)
        {
            ready = new List<IEnumerator>(queue);
            queue.Clear();
        }
        foreach (var action in ready)
        {
            if (runner == null)
            {
                var go = new GameObject("UnityMainThreadDispatcher");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<MonoBehaviour>();
            }
            runner.StartCoroutine(action);
        }
    }

    internal static void Clear()
    {
        lock (queue) queue.Clear();
        runner = null;
    }
}

namespace SIS
{
    /// <summary>Stand-in for the in-app billing plug-in: no store is here, so every purchase request
    /// answers unpaid.</summary>
    public static class IAPManager
    {
        public static bool isDebug;
        public static event Action<string> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;

        public static void PurchaseProduct(string productId)
        {
            Engine.Report("log billing: " + productId + " not paid");
            purchaseFailedEvent?.Invoke("Billing is not available.");
        }

        /// <summary>For a test's own call only: the store reports the product as paid.</summary>
        internal static void CompletePurchaseForTest(string productId) => purchaseSucceededEvent?.Invoke(productId);
    }

    /// <summary>Stand-in for the billing plug-in's shop window: it shows its messages.</summary>
    public class ShopManager : MonoBehaviour
    {
        private static ShopManager instance;
        public static event Action<string> itemSelectedEvent;
        public static event Action<string> itemDeselectedEvent;

        public static ShopManager GetInstance()
        {
            if (instance == null) instance = new GameObject("ShopManager").AddComponent<ShopManager>();
            return instance;
        }

        public static void ShowMessage(string text) =>
            GetInstance().transform.Find("Message Window/Text").GetComponent<Text>().text = text;

    }
}
