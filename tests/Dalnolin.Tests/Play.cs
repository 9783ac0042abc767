using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using DalnolinPlayer;
using EngineHost;
using GameServer;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Dalnolin.Tests
{
    /// <summary>
    /// Plays the game as the player does: the server stand-in in-process on a free loopback port,
    /// DALNOLIN_API_URL pointing at it, scenes loaded through the player's scene table, commands
    /// run and frames stepped until the requests are answered. Static state is cleared first.
    /// </summary>
    public sealed class Play : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly WebApplication server;
        public readonly string Url;
        /// <summary>What the engine reported: scenes, texts, popups, sounds, log lines.</summary>
        public readonly List<string> Changes = new List<string>();

        /// <param name="serverArgs">Options for the server stand-in, such as --TurnSeconds 2.</param>
        public Play(params string[] serverArgs)
        {
            PlayerPrefs.DeleteAll();
            Dalnolin.Utils.SettingsStorage.Music = true;
            Dalnolin.Utils.CharacterIDHolder.id = null;
            Dalnolin.Utils.ClassIDHolder.id = null;
            Dalnolin.Utils.GameHolder.game = null;
            Matching.type = Matching.Type.NORMAL;
            Matching.gameData = null;
            Matching.betAmount = null;
            Shop.lastType = "ITEMS";
            Shop.selectedId = null;
            Market.selectedId = null;
            Market.selectedOrder = null;
            Market.showEquiped = false;
            Market.first = true;
            server = GameServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" }.Concat(serverArgs).ToArray());
            server.StartAsync().GetAwaiter().GetResult();
            Url = server.Urls.First();
            Environment.SetEnvironmentVariable("DALNOLIN_API_URL", Url);
            Engine.Changed += Record;
        }

        private void Record(string what) => Changes.Add(what);

        /// <summary>Opens a scene as a fresh start and lets it load.</summary>
        public Play Open(string scene)
        {
            Host.Open(scene);
            Host.Settle(false);
            return this;
        }

        /// <summary>Runs a typed command, as the player does, and lets its requests finish.</summary>
        public Play Do(string command)
        {
            string error = Commands.Run(command, false);
            if (error != null) throw new InvalidOperationException(error);
            Host.Settle(false);
            return this;
        }

        public Play Wait(float seconds)
        {
            Host.Wait(seconds, false);
            Host.Settle(false);
            return this;
        }

        public string Scene => Engine.ActiveScene;

        /// <summary>The text at a path as `show` prints it; null when nothing is there.</summary>
        public string Text(string path) => Commands.Resolve(path)?.GetComponents<Text>().FirstOrDefault()?.text;

        public bool Said(string text) => Changes.Any(c => c.Contains(text));

        /// <summary>Sends a request straight to the server stand-in, as another user's client would.</summary>
        public (int status, JToken body) Api(string method, string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Url + path);
            if (body != null) request.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
            var response = client.Send(request);
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return ((int)response.StatusCode, text.Length > 0 ? JToken.Parse(text) : null);
        }

        /// <summary>Registers an account straight on the server and gives its token.</summary>
        public string Account(string username)
        {
            var (status, body) = Api("POST", "/users", new { email = username + "@example.com", username, password = "secret12!" });
            if (status != 201) throw new InvalidOperationException("register " + username + ": " + status);
            return (string)body["access_token"];
        }

        /// <summary>Makes the game's session the given account's, as a login would.</summary>
        public void SignIn(string token)
        {
            var storage = new Dalnolin.Utils.UserStorage();
            storage.SaveToken(token);
            storage.SaveTokenExpiration(Dalnolin.Utils.Time.Now() + 3600);
        }

        public void Dispose()
        {
            Engine.Changed -= Record;
            Engine.Reset();
            server.StopAsync().GetAwaiter().GetResult();
            server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
