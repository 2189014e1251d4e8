// Stand-in for the host CMS's pipelines: named lists of processors (filled by ConfigReader) run in order on one args object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Sitecore.Data.Items;
using Sitecore.Workflows.Simple;

namespace Sitecore.Pipelines
{
    /// <summary>
    /// This stub's PipelineArgs has no abort flag, so CorePipeline.Run always calls each processor
    /// in turn; Sitecore stops a pipeline once a processor calls AbortPipeline on its args.
    /// </summary>
    public class PipelineArgs
    {
    }

    public static class CorePipeline
    {
        private static readonly Dictionary<string, List<KeyValuePair<object, string>>> Pipelines = new Dictionary<string, List<KeyValuePair<object, string>>>(StringComparer.OrdinalIgnoreCase);

        public static void AddProcessor(string pipelineName, object processor, string method, Type anchor = null, bool after = false)
        {
            lock (Pipelines)
            {
                List<KeyValuePair<object, string>> processors;
                if (!Pipelines.TryGetValue(pipelineName, out processors))
                {
                    Pipelines[pipelineName] = processors = new List<KeyValuePair<object, string>>();
                }

                var index = anchor == null ? -1 : processors.FindIndex(p => p.Key.GetType() == anchor);
                processors.Insert(index < 0 ? processors.Count : index + (after ? 1 : 0), new KeyValuePair<object, string>(processor, method));
            }
        }

        public static void Run(string pipelineName, PipelineArgs args)
        {
            Run(pipelineName, args, true);
        }

        public static void Run(string pipelineName, PipelineArgs args, bool failIfNotExists)
        {
            List<KeyValuePair<object, string>> processors;
            lock (Pipelines)
            {
                Pipelines.TryGetValue(pipelineName, out processors);
                processors = processors == null ? null : processors.ToList();
            }

            if (processors == null && failIfNotExists)
            {
                throw new InvalidOperationException("Pipeline not found: " + pipelineName);
            }

            foreach (var processor in processors ?? new List<KeyValuePair<object, string>>())
            {
                Invoke(processor.Key, processor.Value, args);
            }
        }

        internal static void Invoke(object processor, string methodName, object args)
        {
            var method = processor.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(m => m.Name == methodName && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(args));
            try
            {
                method.Invoke(method.IsStatic ? null : processor, new[] { args });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }

    public static class Pipeline
    {
        public static void Start(Item processorsRoot, PipelineArgs args)
        {
            foreach (var child in processorsRoot.Children.Where(c => !string.IsNullOrEmpty(c["Type"])))
            {
                var workflowArgs = args as WorkflowPipelineArgs;
                if (workflowArgs != null)
                {
                    workflowArgs.ProcessorItem = new ProcessorItem(child);
                }

                CorePipeline.Invoke(Activator.CreateInstance(Type.GetType(child["Type"], true)), "Process", args);
            }
        }
    }
}
