// The start: the engine's part of building a scene. Each scene holds one object per script; the
// public fields that a scene would wire in the editor are filled with objects named after them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EngineHost;
using UnityEngine;

namespace DalnolinPlayer
{
    public static class SceneTable
    {
        public const string FirstScene = "TapToStart";

        /// <summary>Scene name to the scripts that it holds, taken from the code.</summary>
        public static readonly Dictionary<string, Type[]> Scripts = new Dictionary<string, Type[]>
        {
            ["TapToStart"] = new[] { typeof(TapToStart), typeof(MusicMenu) },
            ["Login"] = new[] { typeof(Login) },
            ["Register"] = new[] { typeof(Register), typeof(RegisterLanguage) },
            ["SelectClass"] = new[] { typeof(SelectClass), typeof(GridClassesPrefab), typeof(BackToMenuButtonPrefab) },
            ["CreateHero"] = new[] { typeof(CreateHero) },
            ["MainMenu"] = new[] { typeof(MainMenu), typeof(PopupInit), typeof(PopupHide) },
            ["Shop"] = new[] { typeof(Shop), typeof(SIS.IAPListener), typeof(SIS.IAPContainer) },
            ["Items"] = new[] { typeof(Items) },
            ["Abilities"] = new[] { typeof(Abilities) },
            ["Arks"] = new[] { typeof(Arks) },
            ["Market"] = new[] { typeof(Market) },
            ["Clans"] = new[] { typeof(Clans) },
            ["Ranking"] = new[] { typeof(Ranking), typeof(GridRankingPrefab) },
            ["BetMatchs"] = new[] { typeof(BetMatchs) },
            ["FindingMatch"] = new[] { typeof(Matching) },
            ["Game"] = new[] { typeof(Game) },
            ["Credits"] = new[] { typeof(Credits) },
            ["Wallet"] = new[] { typeof(WalletLanguage), typeof(Credits) },
            ["Profile"] = new[] { typeof(Credits) },
            ["PlayMenu"] = new[] { typeof(Credits) },
        };

        /// <summary>Objects, by path, that a scene holds hidden at load, as its layout has them: the
        /// panels that the scripts toggle open, and the Register terms tick (the checkbox's first
        /// child), unticked until the user clicks the checkbox.</summary>
        public static readonly Dictionary<string, string[]> Hidden = new Dictionary<string, string[]>
        {
            ["MainMenu"] = new[] { "Notifications", "HeroStats", "PlayMenu", "Opacity" },
            ["Register"] = new[] { "ActiveCheckbox/ActiveCheckbox 0" },
        };

        public static void Build(string name)
        {
            if (!Scripts.TryGetValue(name, out Type[] scripts))
            {
                Engine.Report("log error: scene '" + name + "' is not in the build");
                return;
            }
            Engine.BeginLoad();
            var made = new List<MonoBehaviour>();
            foreach (Type script in scripts)
            {
                var go = new GameObject(script.Name);
                if (script == typeof(MusicMenu))
                {
                    go.tag = "Music";
                    go.AddComponent<AudioSource>();
                }
                made.Add((MonoBehaviour)go.AddComponent(script));
            }
            foreach (var behaviour in made) Wire(behaviour, made);
            foreach (string hidden in Hidden.GetValueOrDefault(name, new string[0]))
            {
                GameObject.Find(hidden).SetActive(false);
            }
            Engine.EndLoad();
        }

        /// <summary>Fills each null public field of a Component or GameObject type, as the scene would.</summary>
        private static void Wire(MonoBehaviour behaviour, List<MonoBehaviour> made)
        {
            foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.GetValue(behaviour) != null) continue;
                Type type = field.FieldType;
                if (type == typeof(GameObject))
                {
                    field.SetValue(behaviour, new GameObject(field.Name));
                }
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    object existing = made.FirstOrDefault(type.IsInstanceOfType);
                    if (existing == null)
                    {
                        var go = new GameObject(field.Name);
                        existing = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
                    }
                    field.SetValue(behaviour, existing);
                }
            }
        }
    }
}
