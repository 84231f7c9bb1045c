/*
 * Loads the embedded signicon asset bundle once, in the static constructor, and exposes the sign
 * icon material along with a black-tinted copy of it used for the icon outline. Unload releases
 * the bundle and everything loaded from it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Jotunn.Utils;
using UnityEngine;
using Zen;

namespace EvsaNex;

public static class Assets
{
    private static readonly AssetBundle Bundle;
    public static readonly Material SignIconMaterial;
    public static readonly Material SignIconOutlineMaterial;

    [SuppressMessage("ReSharper", "ObjectCreationAsStatement", Justification = "Initialization-only")]
    static Assets()
    {
        try
        {
            Bundle = AssetUtils.LoadAssetBundleFromResources("Resources.signicon");

            SignIconMaterial = Bundle.LoadAsset<Material>("SignIcon");
            SignIconOutlineMaterial = new Material(SignIconMaterial)
            {
                color = Color.black
            };
        }
        catch (Exception ex)
        {
            // Any load failure is rethrown with the inner exception's text, so the type
            // initializer fails on first use of any member.
            throw new Exception($"Assets failed to load: {ex}");
        }
    }

    public static void Unload()
    {
        try
        {
            // Passing true also unloads objects loaded from the bundle, SignIconMaterial among
            // them.
            Bundle.Unload(true);
        }
        catch
        {
            Logging<Plugin>.Info("Assets already unloaded.");
        }
    }
}
