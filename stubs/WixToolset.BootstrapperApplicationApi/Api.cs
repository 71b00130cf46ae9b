// STAND-IN: the types of the Burn engine's managed bootstrapper-application API that this
// project calls, written from its callers. No WixToolset package is served here; see Engine.cs
// for the plain in-process engine that plays the host's part.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public enum LaunchAction { Unknown, Help, Layout, Uninstall, Cache, Install, Modify, Repair, UpdateReplace, UpdateReplaceEmbedded }

    public enum Display { Unknown, Embedded, None, Passive, Full }

    public enum LogLevel { None, Standard, Verbose, Debug, Error }

    public enum Result { Error = -1, None, Ok, Cancel, Abort, Retry, Ignore, Yes, No, Close, Help, TryAgain, Continue }

    public enum RelationType { None, Detect, Upgrade, Addon, Patch, Dependent, Update }

    public enum RelatedOperation { None, Downgrade, MinorUpdate, MajorUpgrade, Remove, Install, Repair }

    public enum PackageState { Unknown, Obsolete, Absent, Cached, Present, Superseded }

    public enum FeatureState { Unknown, Absent, Advertised, Local, Source }

    public enum RequestState { None, ForceAbsent, Absent, Cache, Present, ForcePresent, Repair }

    public interface IEngine
    {
        bool ContainsVariable(string name);
        string GetVariableString(string name);
        void SetVariableString(string name, string value, bool formatted);
        string FormatString(string format);
        bool EvaluateCondition(string condition);
        void Log(LogLevel level, string message);
        void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password);
        void Detect();
        void Plan(LaunchAction action);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
    }

    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        Display Display { get; }
        string CommandLine { get; }
        string LayoutDirectory { get; }
    }

    public class ResultEventArgs : EventArgs
    {
        public Result Result { get; set; }
    }

    public class StatusEventArgs : ResultEventArgs
    {
        public StatusEventArgs(int status)
        {
            Status = status;
        }
        public int Status { get; }
    }

    public class DetectBeginEventArgs : ResultEventArgs
    {
        public DetectBeginEventArgs(bool installed, int packageCount)
        {
            Installed = installed;
            PackageCount = packageCount;
        }
        public bool Installed { get; }
        public int PackageCount { get; }
    }

    public class DetectRelatedBundleEventArgs : ResultEventArgs
    {
        public DetectRelatedBundleEventArgs(string productCode, RelationType relationType, string bundleTag, bool perMachine, Version version, RelatedOperation operation)
        {
            ProductCode = productCode;
            RelationType = relationType;
            BundleTag = bundleTag;
            PerMachine = perMachine;
            Version = version;
            Operation = operation;
        }
        public string ProductCode { get; }
        public RelationType RelationType { get; }
        public string BundleTag { get; }
        public bool PerMachine { get; }
        public Version Version { get; }
        public RelatedOperation Operation { get; }
    }

    public class DetectRelatedMsiPackageEventArgs : ResultEventArgs
    {
        public DetectRelatedMsiPackageEventArgs(string packageId, RelatedOperation operation)
        {
            PackageId = packageId;
            Operation = operation;
        }
        public string PackageId { get; }
        public RelatedOperation Operation { get; }
    }

    public class DetectPackageCompleteEventArgs : ResultEventArgs
    {
        public DetectPackageCompleteEventArgs(string packageId, PackageState state)
        {
            PackageId = packageId;
            State = state;
        }
        public string PackageId { get; }
        public PackageState State { get; }
    }

    public class DetectMsiFeatureEventArgs : ResultEventArgs
    {
        public DetectMsiFeatureEventArgs(string featureId, FeatureState state)
        {
            FeatureId = featureId;
            State = state;
        }
        public string FeatureId { get; }
        public FeatureState State { get; }
    }

    public class DetectCompleteEventArgs : StatusEventArgs
    {
        public DetectCompleteEventArgs(int status) : base(status) { }
    }

    public class PlanPackageBeginEventArgs : ResultEventArgs
    {
        public PlanPackageBeginEventArgs(string packageId, RequestState state)
        {
            PackageId = packageId;
            State = state;
        }
        public string PackageId { get; }
        /// <summary>The requested state; the BA may change it.</summary>
        public RequestState State { get; set; }
    }

    public class PlanMsiFeatureEventArgs : ResultEventArgs
    {
        public PlanMsiFeatureEventArgs(string featureId, FeatureState state)
        {
            FeatureId = featureId;
            State = state;
        }
        public string FeatureId { get; }
        /// <summary>The requested state; the BA may change it.</summary>
        public FeatureState State { get; set; }
    }

    public class PlanCompleteEventArgs : StatusEventArgs
    {
        public PlanCompleteEventArgs(int status) : base(status) { }
    }

    public class ApplyCompleteEventArgs : StatusEventArgs
    {
        public ApplyCompleteEventArgs(int status) : base(status) { }
    }

    public class ResolveSourceEventArgs : ResultEventArgs
    {
        public ResolveSourceEventArgs(string packageOrContainerId, string payloadId)
        {
            PackageOrContainerId = packageOrContainerId;
            PayloadId = payloadId;
        }
        public string PackageOrContainerId { get; }
        public string PayloadId { get; }
    }

    /// <summary>
    /// The engine's events that a bootstrapper application and its extensions subscribe to.
    /// </summary>
    public interface IDefaultBootstrapperApplication
    {
        event EventHandler<DetectBeginEventArgs> DetectBegin;
        event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
        event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        event EventHandler<DetectCompleteEventArgs> DetectComplete;
        event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
        event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
        event EventHandler<PlanCompleteEventArgs> PlanComplete;
        event EventHandler<ResolveSourceEventArgs> ResolveSource;
        event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
    }

    public class CreateEventArgs : EventArgs
    {
        public CreateEventArgs(IEngine engine, IBootstrapperCommand command)
        {
            Engine = engine;
            Command = command;
        }
        public IEngine Engine { get; }
        public IBootstrapperCommand Command { get; }
    }

    /// <summary>
    /// The base a bootstrapper application derives from: it receives the engine and command in
    /// OnCreate, runs in Run, and raises the engine's events through the On* methods.
    /// </summary>
    public abstract class BootstrapperApplication : IDefaultBootstrapperApplication
    {
        public event EventHandler<DetectBeginEventArgs> DetectBegin;
        /// <summary>
        /// Only these eleven events exist in this stub. The real Burn API has many more, such as
        /// the begin, progress and complete events of caching and executing, so a handler written
        /// against this stub never sees them.
        /// </summary>
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        /// <summary>
        /// No On* method raises DetectRelatedBundle or DetectRelatedMsiPackage in this stub, so
        /// their handlers never run here. The real engine raises them for each related bundle or
        /// package it finds while detecting.
        /// </summary>
        public event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
        public event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ResolveSourceEventArgs> ResolveSource;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        protected virtual void OnCreate(CreateEventArgs args) { }

        protected abstract void Run();

        internal void Create(IEngine engine, IBootstrapperCommand command) => OnCreate(new CreateEventArgs(engine, command));

        internal void RunApplication() => Run();

        protected internal virtual void OnDetectBegin(DetectBeginEventArgs args) => DetectBegin?.Invoke(this, args);
        protected internal virtual void OnDetectPackageComplete(DetectPackageCompleteEventArgs args) => DetectPackageComplete?.Invoke(this, args);
        protected internal virtual void OnDetectMsiFeature(DetectMsiFeatureEventArgs args) => DetectMsiFeature?.Invoke(this, args);
        protected internal virtual void OnDetectComplete(DetectCompleteEventArgs args) => DetectComplete?.Invoke(this, args);
        protected internal virtual void OnPlanPackageBegin(PlanPackageBeginEventArgs args) => PlanPackageBegin?.Invoke(this, args);
        protected internal virtual void OnPlanMsiFeature(PlanMsiFeatureEventArgs args) => PlanMsiFeature?.Invoke(this, args);
        protected internal virtual void OnPlanComplete(PlanCompleteEventArgs args) => PlanComplete?.Invoke(this, args);
        protected internal virtual void OnResolveSource(ResolveSourceEventArgs args) => ResolveSource?.Invoke(this, args);
        protected internal virtual void OnApplyComplete(ApplyCompleteEventArgs args) => ApplyComplete?.Invoke(this, args);
    }
}
