// Stand-in for the Unity engine, which can't be had here. Android.cs uses only its namespace.
namespace UnityEngine
{}
