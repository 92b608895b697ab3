using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket.Client;
using Domain;
using Mivorio.Server;
using UnityEngine;

namespace Mivorio.Tests
{
    /// <summary>
    /// A fresh user logged in through the client's LoginProcessor, as the start does, to a server
    /// stand-in of its own on a free loopback port with the shipped game data. Use it in a
    /// [Collection("Client")] test (or as its class fixture) and dispose it at the end.
    /// </summary>
    public class ClientSession : IDisposable
    {
        public class Host : MonoBehaviour
        {
        }

        public readonly GameServer Server;
        public readonly Host Owner;
        private readonly string _persistentDataPath = Path.Combine(Path.GetTempPath(), "MivorioClientSession", Guid.NewGuid().ToString("N"));
        private readonly List<KeyValuePair<Type, GameEventHandler>> _handlers = new List<KeyValuePair<Type, GameEventHandler>>();
        private readonly List<Communicator> _communicators = new List<Communicator>();

        public ClientSession(GmLevel defaultGmLevel = GmLevel.None, bool login = true)
        {
            Player.ResourcesPath = Path.GetDirectoryName(GameData.Folder);
            Player.PersistentDataPath = _persistentDataPath;
            Player.Reset();
            Player.RealTime = true;
            G.DevIid = Guid.NewGuid().ToString("N");

            Server = new GameServer(new GameServerSettings { GameDataPath = GameData.Folder, DefaultGmLevel = defaultGmLevel });
            Server.Start();
            Owner = new GameObject("SessionOwner").AddComponent<Host>();
            UnityEngine.Object.DontDestroyOnLoad(Owner.gameObject);
            if (login)
            {
                var task = Login();
                if (task.Exception != null)
                    throw new Exception("Login failed", task.Exception);
            }
        }

        public IPEndPoint EndPoint
        {
            get { return new IPEndPoint(IPAddress.Loopback, Server.Port); }
        }

        /// <summary>
        /// Logs G.Iid in with a fresh MainContext, as the start does, and returns the finished task.
        /// </summary>
        public Task Login(IPEndPoint endPoint = null)
        {
            G.MainContext = new MainContext();
            var task = Send(LoginProcessor.Login(Owner, endPoint ?? EndPoint, G.Iid, null));
            if (G.Communicator != null && _communicators.Contains(G.Communicator) == false)
                _communicators.Add(G.Communicator);
            return task;
        }

        /// <summary>
        /// Runs frames until a coroutine yielding the task's WaitHandle resumes, and returns the task.
        /// </summary>
        public T Send<T>(T task) where T : Task
        {
            var resumed = false;
            Owner.StartCoroutine(WaitFor(task.WaitHandle, () => resumed = true));
            if (Player.RunUntil(() => resumed, 1000, 0.01f) == false)
                throw new TimeoutException("The task did not complete");
            return task;
        }

        private static IEnumerator WaitFor(object waitHandle, Action resumed)
        {
            yield return waitHandle;
            resumed();
        }

        /// <summary>
        /// The events of type T that G.GameEventSystem raises from now on, in order.
        /// </summary>
        public List<T> Record<T>() where T : IGameEvent
        {
            var events = new List<T>();
            GameEventHandler handler = e => events.Add((T)e);
            G.GameEventSystem.RegisterHandler(typeof(T), handler);
            _handlers.Add(new KeyValuePair<Type, GameEventHandler>(typeof(T), handler));
            return events;
        }

        /// <summary>
        /// The channels of every login are closed while the frame loop runs, so the client handles
        /// their close in this session (with no scene, ApplicationComponent.HandleChannelClose logs a
        /// NullReferenceException at G.UiManager). A kick's reason, which the client keeps, is cleared.
        /// </summary>
        public void Dispose()
        {
            foreach (var handler in _handlers)
                G.GameEventSystem.UnregisterHandler(handler.Key, handler.Value);
            foreach (var channel in _communicators.SelectMany(c => c.Channels).ToList())
                channel.Close();
            UnityEngine.Object.Destroy(Owner.gameObject);
            Player.Frame(0.01f);
            G.Communicator = null;
            G.ApplicationComponent.SetKickReason(KickReason.None);
            G.MainContext = new MainContext();
            G.DevIid = null;
            Server.Dispose();
            Player.RealTime = false;
            Player.Reset();
            if (Directory.Exists(_persistentDataPath))
                Directory.Delete(_persistentDataPath, true);
        }
    }
}
