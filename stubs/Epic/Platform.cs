// Stand-in for Epic Online Services' platform (Epic.OnlineServices.Platform): initialize, create a platform, and Tick it
// to deliver the answers of the calls made on its interfaces (each answer comes on the first Tick after its call).
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.UserInfo;
using UnityEngine;

namespace Epic.OnlineServices.Platform
{
    public struct InitializeOptions
    {
        public Utf8String ProductName { get; set; }

        public Utf8String ProductVersion { get; set; }
    }

    public struct ClientCredentials
    {
        public Utf8String ClientId { get; set; }

        public Utf8String ClientSecret { get; set; }
    }

    public struct Options
    {
        public Utf8String ProductId { get; set; }

        public Utf8String SandboxId { get; set; }

        public Utf8String DeploymentId { get; set; }

        public ClientCredentials ClientCredentials { get; set; }
    }

    // Types named by the SDK files that src/ holds (Android start-up); nothing reads them.
    public struct AndroidInitializeOptionsSystemInitializeOptions
    {
    }

    public struct InitializeThreadAffinity
    {
    }

    public struct AndroidInitializeOptionsInternal
    {
    }

    public sealed class PlatformInterface
    {
        static bool initialized;
        readonly List<Action> pending = new List<Action>();
        readonly AuthInterface auth;
        readonly UserInfoInterface userInfo;
        bool released;

        static PlatformInterface()
        {
            EngineLoop.ResetHooks.Add(() => initialized = false);
        }

        PlatformInterface()
        {
            auth = new AuthInterface(this);
            userInfo = new UserInfoInterface(this);
        }

        public static Result Initialize(ref InitializeOptions options)
        {
            if (initialized) return Result.AlreadyConfigured;
            initialized = true;
            return Result.Success;
        }

        // Null until the SDK is initialized.
        public static PlatformInterface Create(ref Options options) => initialized ? new PlatformInterface() : null;

        public static Result Shutdown()
        {
            if (!initialized) return Result.NotConfigured;
            initialized = false;
            return Result.Success;
        }

        public AuthInterface GetAuthInterface() => auth;

        public UserInfoInterface GetUserInfoInterface() => userInfo;

        public void Tick()
        {
            if (released) return;
            var due = pending.ToArray();
            pending.Clear();
            foreach (var answer in due) answer();
        }

        public void Release()
        {
            released = true;
            pending.Clear();
        }

        internal void Answer(Action answer)
        {
            if (!released) pending.Add(answer);
        }
    }
}
