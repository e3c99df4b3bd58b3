/*
 * Holds the settings a CI build step reads: the Android keystore path and alias, the asset bundle
 * output directory, and flags for building bundles and naming the manifest after the platform. It
 * also holds Apple automatic signing, per-platform output paths and a development-build flag. Each
 * value sits in a private serialized field, so it is edited in the Unity inspector and read
 * through a read-only property. Nothing in the class changes a value after deserialization.
 */
using System;
using UnityEngine;

namespace MiriZa.SDK.CIBuild
{
    [Serializable]
    public class BuildSettings
    {
        [SerializeField] private string _keystorePath = "StoreUpload.keystore";
        public string KeystorePath => _keystorePath;
        
        [SerializeField] private string _keystoreAlias = "<KeyStoreAlias>";
        public string KeystoreAlias => _keystoreAlias;
        
        [SerializeField] private string _assetBundleDirectory = "Assets/StreamingAssets";
        public string AssetBundleDirectory => _assetBundleDirectory;
        
        [SerializeField] private bool _buildAssetbundles = true;
        public bool BuildAssetbundles => _buildAssetbundles;
        
        [SerializeField] private bool _nameManifestAfterPlatform = true;
        public bool NameManifestAfterPlatform => _nameManifestAfterPlatform;

        [SerializeField] private bool _appleEnableAutomaticSigning = true;
        public bool AppleEnableAutomaticSigning => _appleEnableAutomaticSigning;
        
        /// <summary>
        /// The header groups the output paths and the development flag below it in the inspector.
        /// Their defaults are relative paths, and the header text says CI overrides them.
        /// </summary>
        [Header("Local Testing / Overriden by CI")]
        [SerializeField] private string _androidBuildPath = "Builds/Android.apk";
        public string AndroidBuildPath => _androidBuildPath;
        
        [SerializeField] private string _iosBuildPath = "Builds/iOS";
        public string IosBuildPath => _iosBuildPath;
        
        [SerializeField] private string _win64BuildPath = "Builds/Windows64/Windows64.exe";
        public string Win64BuildPath => _win64BuildPath;
        
        [SerializeField] private string _win86BuildPath = "Builds/Windows86/Windows86.exe";
        public string Win86BuildPath => _win86BuildPath;
        
        [SerializeField] private bool _developmentBuild = false;
        public bool DevelopmentBuild => _developmentBuild;
    }
}
