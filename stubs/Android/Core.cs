// Stand-in for Mono.Android's core types: Android.Content.Context, Android.App.Activity, Android.App.Application,
// Android.OS.Bundle (skeleton; the Android stand-in fills in the members the app calls).
using System;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnDestroy() { }
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; protected set; }
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
    }
}
