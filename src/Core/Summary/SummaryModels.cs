/*
 * Types for reading a summary job's JSON result. A SummaryResult carries an id, a status, optional
 * start and stop times, and either a success output or an error text. A success output holds the
 * result text and an optional trace of prompts and input/output steps. Enums are read and written
 * by name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalnonix.ZalnoRo.Client.Core.Summary
{

    public class SummaryResult
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Null when the job has not succeeded or the JSON omits it.
        /// </summary>
        [JsonProperty(PropertyName = "success")]
        public SummarySuccessOutput? Success { get; set; }

        [JsonProperty(PropertyName = "error")]
        public SummaryErrorResult? Error { get; set; }

        [JsonProperty(PropertyName = "status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public JobStatus Status { get; set; }

        /// <summary>
        /// Nullable, so a job that has not started or stopped leaves these null.
        /// </summary>
        [JsonProperty(PropertyName = "start_time")]
        public DateTime? StartTime { get; set; }

        [JsonProperty(PropertyName = "stop_time")]
        public DateTime? StopTime { get; set; }
    }

    public class SummarySuccessOutput
    {
        [JsonProperty(PropertyName = "result")]
        public string? Result { get; set; }

        [JsonProperty(PropertyName = "trace")]
        public Trace? Trace { get; set; }
    }

    /// <summary>
    /// Records how the result was produced: the method used, the prompts either as a PromptClass or
    /// as a flat qa_prompt string, and the steps.
    /// </summary>
    public class Trace
    {
        [JsonProperty(PropertyName = "trace_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SummaryType TraceType { get; set; }

        [JsonProperty(PropertyName = "prompts")]
        public PromptClass? Prompts { get; set; }

        /// <summary>
        /// Prompts as a flattened table instead of Prompts PromptClass object.
        /// </summary>
        [JsonProperty(PropertyName = "qa_prompt")]
        public string? QAPrompt { get; set; }

        /// <summary>
        /// Typically has 1 item, however if the prompt is too long to fit into a single chunk, the trace will return 2 items as a list ot possible outcomes.
        /// </summary>
        [JsonProperty(PropertyName = "steps")]
        public IEnumerable<TraceStep>? Steps { get; set; }
    }

    public class TraceStep
    {
        [JsonProperty(PropertyName = "input")]
        public string? Input { get; set; }

        [JsonProperty(PropertyName = "output")]
        public string? Output { get; set; }
    }

    public class PromptClass
    {
        [JsonProperty(PropertyName = "map_prompt")]
        public string? MapPrompt { get; set; }

        [JsonProperty(PropertyName = "reduce_prompt")]
        public string? ReducePrompt { get; set; }

        [JsonProperty(PropertyName = "finalize_prompt")]
        public string? FinalizePrompt { get; set; }
    }

    /// <summary>
    /// Members are lower-case so that the converter writes them exactly as "distill" and "search".
    /// </summary>
    public enum SummaryType
    {
        distill,
        search
    }

    /// <summary>
    /// Read from the status field by name, e.g. "Running" becomes JobStatus.Running.
    /// </summary>
    public enum JobStatus
    {
        Ready,
        Running,
        Success,
        Failed
    }

    public class SummaryErrorResult
    {
        [JsonProperty(PropertyName = "error")]
        public string? Error { get; set; }
    }
}
