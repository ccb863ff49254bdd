/*
 * Joins or leaves a shared session from a form that holds one session ID. After the first render
 * it loads the stored model and builds a new edit context around it. If the page address has a
 * fragment and no session is joined, it takes the ID from the fragment and connects. Submitting
 * the form normalizes the ID, stores it and switches between joining and leaving. Session updates
 * from the client copy the joined ID back into the stored model.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Sessions;

public class SessionConnector : ComponentBase, IDisposable
{
	/// <summary>
	/// SetModel replaces this once the stored model loads; until then it wraps a throwaway model.
	/// </summary>
	private EditContext editContext = new(new ModelState());
	private ValidationMessageStore messages = null!;
	private StorageValue<ModelState> modelStorage = new("txtSessionId", new ModelState());
	[Inject] private NavigationManager Nav { get; set; } = null!;
	[Inject] private SessionStorage Storage { get; set; } = null!;
	[Inject] private StateHubClient StateClient { get; set; } = null!;

	private ModelState Model
	{
		get => (ModelState)editContext.Model;
		set => SetModel(value);
	}

	private string ConnectButtonCss => !StateClient.Joined ? "btn-purple" : "btn-danger";
	private string ConnectButtonLabel => !StateClient.Joined ? "Connect" : "Disconnect";

	#region Lifecycle

	/// <inheritdoc />
	protected override async Task OnInitializedAsync()
	{
		// Subscribing before InitializeAsync means updates raised during initialization are not
		// missed. The direct call afterwards picks up a session that was already joined.
		StateClient.StateUpdated += OnStateUpdated;
		await StateClient.InitializeAsync();
		OnStateUpdated(null);
	}

	/// <inheritdoc />
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			// The service's stored value replaces the default, and assigning Model rebuilds the
			// edit context and message store around it.
			modelStorage = await Storage.Value(modelStorage, _ => { });
			Model = modelStorage.Value!;
			StateHasChanged();
			await SetSessionIdFromUrlAsync();
		}
	}

	#endregion

	/// <summary>
	///   Looks at the current URL for a fragment
	///   of the form #uuid
	///   and automatically populate the model state
	///   with the given value.
	/// </summary>
	private async Task SetSessionIdFromUrlAsync()
	{
		var fragment = ParseSessionId(Nav.Uri);
		// Connecting toggles, so a client already in a session, as when coming back to its link,
		// is left as it is.
		if (fragment.IsNullOrWhiteSpace() || StateClient.Joined)
			return;

		Model.SessionId = fragment!;
		StateHasChanged();
		await OnConnectClicked();
	}

	private void OnStateUpdated(StateModel? _)
	{
		if (StateClient.Session == null)
			return;

		modelStorage.Value.SessionId = StateClient.Session.Id;
		// State updates can arrive outside the renderer's context, so the re-render is dispatched
		// through InvokeAsync.
		InvokeAsync(StateHasChanged);
	}

	private void SetModel(ModelState model)
	{
		// A new model needs a new context, so the message store is rebuilt against it and messages
		// land on the context the form renders. Editing a field clears that field's messages, and
		// a validation request clears them all.
		editContext = new EditContext(model);
		editContext.OnFieldChanged += (_, args) =>
		{
			messages.Clear(args.FieldIdentifier);
		};
		editContext.OnValidationRequested += (_, _) =>
		{
			messages.Clear();
		};
		messages = new ValidationMessageStore(editContext);
	}

	private async Task OnConnectClicked()
	{
		// Normalizing first lets a pasted link or padded text work as an ID, and the normalized
		// form is what gets stored and joined.
		Model.SessionId = ParseSessionId(Model.SessionId);
		modelStorage.Value = Model;

		if (!StateClient.Joined)
		{
			var resp = await StateClient.JoinSession(Model.SessionId);
			if (!resp.Success)
			{
				// After a failed join the client stays unjoined, and the response label shows
				// under the ID field.
				messages.Add(() => Model.SessionId, resp.Label);
				editContext.NotifyValidationStateChanged();
				return;
			}

			messages.Clear();
		}
		else
		{
			await StateClient.LeaveSession();
		}
	}

	private class ModelState
	{
		public string SessionId { get; set; } = "";
	}

	public void Dispose()
	{
		StateClient.StateUpdated -= OnStateUpdated;
	}

	public static string ParseSessionId(string txt)
	{
		if (Uri.TryCreate(txt, UriKind.Absolute, out var serviceUri))
			return serviceUri.Fragment.Length >= 1 ? serviceUri.Fragment[1..] : "";

		return txt.Trim();
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<EditForm>(0);
		__builder.AddComponentParameter(1, "EditContext", editContext);
		__builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnConnectClicked));
		__builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => __builder2 =>
		{
			__builder2.OpenElement(4, "div");
			__builder2.AddAttribute(5, "class", "d-flex form-control align-items-center gap-2");
			__builder2.AddMarkupContent(6, "<label for=\"txtSessionId\">Session ID</label>\r\n        ");
			__builder2.OpenComponent<InputText>(7);
			__builder2.AddComponentParameter(8, "id", "txtSessionId");
			__builder2.AddComponentParameter(9, "class", "col form-control form-control-sm");
			// Locked while joined, so the shown ID stays the one in use until disconnecting.
			__builder2.AddComponentParameter(10, "disabled", StateClient.Joined);
			__builder2.AddComponentParameter(11, "Value", Model.SessionId);
			__builder2.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => { Model.SessionId = __value; }));
			__builder2.AddComponentParameter(13, "ValueExpression", (Expression<Func<string>>)(() => Model.SessionId));
			__builder2.CloseComponent();
			__builder2.AddMarkupContent(14, "\r\n        ");
			__builder2.OpenComponent<ValidationMessage<string>>(15);
			__builder2.AddComponentParameter(16, "For", (Expression<Func<string>>)(() => Model.SessionId));
			__builder2.CloseComponent();
			__builder2.AddMarkupContent(17, "\r\n\r\n        ");
			__builder2.OpenElement(18, "button");
			__builder2.AddAttribute(19, "type", "submit");
			__builder2.AddAttribute(20, "class", "btn btn-sm " + ConnectButtonCss);
			__builder2.AddAttribute(21, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, OnConnectClicked));
			__builder2.AddContent(22, ConnectButtonLabel);
			__builder2.CloseElement();
			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
