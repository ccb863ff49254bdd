#nullable enable
#pragma warning disable CS0108 // Hides inherited member

namespace Zenvolin.VRC.OSCLink.Api
{
    [System.CodeDom.Compiler.GeneratedCode("Zenvolin.OpenApiClientGen", "1.0.0.0")]
    public record ProblemDetails
    {
        private string? _type;
        private string? _title;
        private int? _status;
        private string? _detail;
        private string? _instance;

        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public string? Type
        {
            get => _type;
            set => _type = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("title")]
        public string? Title
        {
            get => _title;
            set => _title = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public int? Status
        {
            get => _status;
            set => _status = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("detail")]
        public string? Detail
        {
            get => _detail;
            set => _detail = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("instance")]
        public string? Instance
        {
            get => _instance;
            set => _instance = value;
        }
    }
}
