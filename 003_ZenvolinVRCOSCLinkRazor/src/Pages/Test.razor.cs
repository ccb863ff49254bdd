/*
 * Page at /test that opens two modal prompts and shows the number each returns. The first, a
 * SelectPrompt, builds its own RandomNumberGeneratorModel from the prompt context and submits the
 * task from PickAsync, which waits a second before choosing. The second, a Prompt, receives a
 * model from the caller and submits the result of Pick directly. Both forms check data annotations
 * and the model's Validate before submitting. The buttons call Show on component references
 * captured during rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;
using Zenvolin.VRC.OSCLink.Razor.Services.Modals;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using static Zenvolin.VRC.OSCLink.Razor.Services.Modals.ModalService;

namespace Zenvolin.VRC.OSCLink.Razor.Pages;

[Route("/test")]
public class Test : ComponentBase
{
    /// <summary>
    /// Assigned by the reference captures at the end of BuildRenderTree, so they are set only after
    /// the first render; the buttons that use them do not exist before that render.
    /// </summary>
    SelectPrompt<int> selectRng = null!;
    Prompt<RandomNumberGeneratorModel, int> randomNumberPrompt = null!;
    /// <summary>
    /// Holds the last value returned by either prompt and is rendered at sequence 10; it starts at
    /// 0.
    /// </summary>
    int pickedNumber = 0;

    [Inject]
    private Services.Modals.ModalService Modals { get; set; } = null!;
    
    private static readonly string[] Summaries =
    [
        "Freezing", "Bracing", "Chilly", "Cool", "Mild", "Warm", "Balmy", "Hot", "Sweltering", "Scorching"
    ];
    
    /// <summary>
    /// Returns 25 forecasts for the 1st to the 25th day after today, with TemperatureC from -20 to
    /// 54 because Random.Next excludes its upper bound, and a summary index from 0 to 9.
    /// </summary>
    public List<WeatherForecast> Get() =>
        Enumerable.Range(1, 25).Select(index => new WeatherForecast
            {
                Date = DateOnly.FromDateTime(DateTime.Now.AddDays(index)),
                TemperatureC = Random.Shared.Next(-20, 55),
                Summary = Summaries[Random.Shared.Next(Summaries.Length)]
            })
            .ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-primary");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            // Because the EventCallback targets this component, Blazor re-renders the page after
            // the await and shows the new pickedNumber.
            pickedNumber = await selectRng.Show();
        }));
        builder.AddMarkupContent(3, "\r\n    Show modal with delay\r\n");
        builder.CloseElement();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "btn btn-primary");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            // The model passed here becomes c.Input inside the prompt, so the form opens with Min
            // 69, Max 420 and a random Seed.
            pickedNumber = await randomNumberPrompt.Show(new RandomNumberGeneratorModel { Min = 69, Max = 420 });
        }));
        builder.AddMarkupContent(8, "\r\n    Show instant modal\r\n");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n\r\n");

        builder.AddContent(10, pickedNumber);
        builder.AddMarkupContent(11, "\r\n\r\n");

        builder.OpenComponent<SelectPrompt<int>>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment<PromptContext<None, int>>)(c => b =>
        {
            // This prompt's input type is None, so the model is obtained from the prompt context's
            // Data instead of being supplied by the caller.
            var model = c.Data.Lazy<RandomNumberGeneratorModel>();

            b.OpenComponent<EditForm>(14);
            b.AddComponentParameter(15, "class", "input-group");
            b.AddComponentParameter(16, nameof(EditForm.Model), model);
            b.AddComponentParameter(17, nameof(EditForm.OnValidSubmit),
                EventCallback.Factory.Create<EditContext>(this, () => c.Submit(model.PickAsync())));
            b.AddAttribute(18, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(_ => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(19);
                form.CloseComponent();
                form.AddMarkupContent(20, "\r\n\r\n        ");

                form.OpenComponent<InputNumber<int>>(21);
                form.AddComponentParameter(22, "class", "form-control");
                // Each input and the submit button are disabled while Loading is true, which
                // PickAsync sets before its delay.
                form.AddComponentParameter(23, "disabled", model.Loading);
                form.AddComponentParameter(24, nameof(InputNumber<int>.Value), model.Seed);
                form.AddComponentParameter(25, nameof(InputNumber<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => model.Seed = value));
                form.AddComponentParameter(26, nameof(InputNumber<int>.ValueExpression), (Expression<Func<int>>)(() => model.Seed));
                form.CloseComponent();
                form.AddMarkupContent(27, "\r\n        ");

                form.OpenComponent<InputNumber<int>>(28);
                form.AddComponentParameter(29, "class", "form-control");
                form.AddComponentParameter(30, "disabled", model.Loading);
                form.AddComponentParameter(31, nameof(InputNumber<int>.Value), model.Min);
                form.AddComponentParameter(32, nameof(InputNumber<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => model.Min = value));
                form.AddComponentParameter(33, nameof(InputNumber<int>.ValueExpression), (Expression<Func<int>>)(() => model.Min));
                form.CloseComponent();
                form.AddMarkupContent(34, "\r\n        ");

                form.OpenComponent<InputNumber<int>>(35);
                form.AddComponentParameter(36, "class", "form-control");
                form.AddComponentParameter(37, "disabled", model.Loading);
                form.AddComponentParameter(38, nameof(InputNumber<int>.Value), model.Max);
                form.AddComponentParameter(39, nameof(InputNumber<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => model.Max = value));
                form.AddComponentParameter(40, nameof(InputNumber<int>.ValueExpression), (Expression<Func<int>>)(() => model.Max));
                form.CloseComponent();
                form.AddMarkupContent(41, "\r\n        ");

                form.OpenElement(42, "button");
                form.AddAttribute(43, "class", "btn btn-primary");
                form.AddAttribute(44, "disabled", model.Loading);
                form.AddAttribute(45, "type", "submit");
                form.AddContent(46, model.Loading ? "Thinking..." : "Pick a random number");
                form.CloseElement();
                form.AddMarkupContent(47, "\r\n        \r\n        ");

                // Lists messages from both DataAnnotationsValidator and
                // IValidatableObject.Validate for the whole form.
                form.OpenComponent<ValidationSummary>(48);
                form.AddComponentParameter(49, "class", "text-danger");
                form.CloseComponent();
            }));
            b.CloseComponent();
        }));
        // The captured reference is cast back to the concrete prompt type so the button handler
        // can call Show on it.
        builder.AddComponentReferenceCapture(50, value => selectRng = (SelectPrompt<int>)value);
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\r\n\r\n");

        builder.OpenComponent<Prompt<RandomNumberGeneratorModel, int>>(52);
        builder.AddAttribute(53, "ChildContent", (RenderFragment<PromptContext<RandomNumberGeneratorModel, int>>)(c => b =>
        {
            // This prompt edits the model instance that was passed to Show, so the form's edits
            // change the caller's object.
            var model = c.Input;

            b.OpenComponent<EditForm>(54);
            b.AddComponentParameter(55, "class", "input-group");
            b.AddComponentParameter(56, nameof(EditForm.Model), model);
            b.AddComponentParameter(57, nameof(EditForm.OnValidSubmit),
                EventCallback.Factory.Create<EditContext>(this, () => c.Submit(model.Pick())));
            b.AddAttribute(58, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(_ => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(59);
                form.CloseComponent();
                form.AddMarkupContent(60, "\r\n\r\n        ");

                form.OpenComponent<InputNumber<int>>(61);
                form.AddComponentParameter(62, "class", "form-control");
                form.AddComponentParameter(63, nameof(InputNumber<int>.Value), model.Seed);
                form.AddComponentParameter(64, nameof(InputNumber<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => model.Seed = value));
                form.AddComponentParameter(65, nameof(InputNumber<int>.ValueExpression), (Expression<Func<int>>)(() => model.Seed));
                form.CloseComponent();
                form.AddMarkupContent(66, "\r\n        ");

                form.OpenComponent<InputNumber<int>>(67);
                form.AddComponentParameter(68, "class", "form-control");
                // max and min are not InputNumber parameters, so they pass through as HTML
                // attributes, and the browser limits each field by the other field's current
                // value.
                form.AddComponentParameter(69, "max", model.Max);
                form.AddComponentParameter(70, nameof(InputNumber<int>.Value), model.Min);
                form.AddComponentParameter(71, nameof(InputNumber<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => model.Min = value));
                form.AddComponentParameter(72, nameof(InputNumber<int>.ValueExpression), (Expression<Func<int>>)(() => model.Min));
                form.CloseComponent();
                form.AddMarkupContent(73, "\r\n        ");

                form.OpenComponent<InputNumber<int>>(74);
                form.AddComponentParameter(75, "class", "form-control");
                form.AddComponentParameter(76, "min", model.Min);
                form.AddComponentParameter(77, nameof(InputNumber<int>.Value), model.Max);
                form.AddComponentParameter(78, nameof(InputNumber<int>.ValueChanged),
                    EventCallback.Factory.Create<int>(this, value => model.Max = value));
                form.AddComponentParameter(79, nameof(InputNumber<int>.ValueExpression), (Expression<Func<int>>)(() => model.Max));
                form.CloseComponent();
                form.AddMarkupContent(80, "\r\n        ");

                form.AddMarkupContent(81, "<button class=\"btn btn-primary\" type=\"submit\">Pick a random number</button>\r\n\r\n        ");

                form.OpenComponent<ValidationSummary>(82);
                form.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(83, value => randomNumberPrompt = (Prompt<RandomNumberGeneratorModel, int>)value);
        builder.CloseComponent();
    }

    public class RandomNumberGeneratorModel : IValidatableObject
    {
        public int Min { get; set; }
        /// <summary>
        /// Only this class sets Loading; PickAsync raises it so the first form can show its busy
        /// state.
        /// </summary>
        public bool Loading { get; private set; }

        public async Task<int> PickAsync()
        {
            Loading = true;
            await Task.Delay(1000);
            return Pick();
        }

        public int Pick()
        {
            // Seeding with Seed makes the pick repeatable: the same Seed, Min and Max give the
            // same number. With Min 69 and Max 420 the result lies between 69 and 419. If Min
            // equals Max the result is Min, and Max below Min makes Random.Next throw, which the
            // validation prevents.
            var rng = new Random(Seed);
            return rng.Next(Min, Max);
        }

        /// <summary>
        /// Initialised from the shared generator, so a new model starts with an arbitrary
        /// non-negative seed.
        /// </summary>
        public int Seed { get; set; } = Random.Shared.Next();

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The two checks test the same condition, so when Max is less than Min both results
            // are yielded, one tied to Max and one to Min, and both inputs are marked invalid; Min
            // equal to Max passes.
            if (Max < Min)
                yield return new ValidationResult("Max must be greater than Min", [nameof(Max)]);

            if (Min > Max)
                yield return new ValidationResult("Min must be less than Max", [nameof(Min)]);
        }

        public int Max { get; set; } = 100;
    }

    public class WeatherForecast
    {
        public DateOnly Date { get; set; }
        public int TemperatureC { get; set; }
        public string? Summary { get; set; }
        /// <summary>
        /// Divides by 0.5556, about 5/9, and truncates toward zero: 20 C gives 35.997, truncated to
        /// 35, so 67 F; -20 C gives -35.997, truncated to -35, so -3 F.
        /// </summary>
        public int TemperatureF => 32 + (int)(TemperatureC / 0.5556);
    }
}
