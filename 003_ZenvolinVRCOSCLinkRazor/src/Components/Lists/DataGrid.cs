/*
 * Renders a sortable table whose columns are DataGridField children. Child content renders inside
 * a cascading value, so each field receives this grid and registers itself through Subscribe. The
 * grid then draws one header cell and one body cell per registered field. Header clicks change the
 * sort list. Dragging header cells rearranges the shared fields list, which moves the matching
 * body cells too.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Lists;

[CascadingTypeParameter(nameof(T))]
public class DataGrid<T> : ComponentBase
{
    [Parameter]
    public IList<T> DataSource { get; set; } = new List<T>();
    /// <summary>
    /// Shared column order for header and body; changed by Subscribe, Unsubscribe and header drag
    /// reordering.
    /// </summary>
    readonly List<DataGridField<T>> fields = new List<DataGridField<T>>();

    /// <summary>
    /// One sort key. Its position in sorts is its priority: the first entry is the primary key and
    /// later ones only break ties.
    /// </summary>
    record Sort(DataGridField<T> Field)
    {
        public bool Descending { get; set; }
        
        public IOrderedEnumerable<T> Order(IOrderedEnumerable<T> items)
        {
            // CreateOrderedEnumerable appends this key after the existing ordering, like ThenBy,
            // using the default comparer. A field without a getter leaves the order unchanged.
            return Field.getter is { } getter ? items.CreateOrderedEnumerable(getter, null, Descending) : items;
        }
    }

    readonly List<Sort> sorts = new();

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    IEnumerable<T> GetSorted()
    {
        // Threads the data source through every sort in list order; with no sorts the source order
        // stays as it is.
        return sorts.Aggregate(DataSource.AsOrdered(), (result, sort) => sort.Order(result));
    }

    public void Subscribe(DataGridField<T> field)
    {
        // Fields call this on every parameter update, so repeats are ignored to avoid duplicate
        // columns.
        if (fields.Contains(field))
            return;

        fields.Add(field);
        StateHasChanged();
    }

    public void Unsubscribe(DataGridField<T> field)
    {
        if (!fields.Remove(field))
            return;
        
        StateHasChanged();
    }

    void CycleSort(DataGridField<T> field)
    {
        // A missing sort is added ascending at the end, with the lowest priority. Ascending
        // becomes descending. Descending is removed only if it is the last sort; otherwise it
        // reverts to ascending and keeps its priority. E.g. with [A desc, B desc], clicking A
        // gives A asc, while clicking B removes B.
        var sort = sorts.FirstOrDefault(x => x.Field == field);
        if (sort is null)
        {
            sorts.Add(new Sort(field));
            return;
        }

        if (sort.Descending)
        {
            if (sorts.Last() == sort)
            {
                sorts.Remove(sort);
                return;
            }

            sort.Descending = false;
        }
        else
        {
            sort.Descending = true;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CascadingValue<DataGrid<T>>>(0);
        __builder.AddComponentParameter(1, "Value", this);
        // The grid instance never changes, so fixing it spares descendants from re-notification on
        // every grid render.
        __builder.AddComponentParameter(2, "IsFixed", true);
        __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(4, ChildContent);
        }));
        __builder.CloseComponent();

        __builder.AddMarkupContent(5, "\r\n\r\n");

        __builder.OpenElement(6, "table");
        __builder.AddAttribute(7, "class", "table");

        __builder.OpenElement(8, "thead");
        __builder.OpenComponent<DraggableList<DataGridField<T>>>(9);
        __builder.AddComponentParameter(10, "T", "tr");
        __builder.AddComponentParameter(11, "TElementType", "th");
        __builder.AddComponentParameter(12, "Items", fields);
        __builder.AddComponentParameter(13, "OnReorder",
            EventCallback.Factory.Create<ListReorderedEventArgs>(this, args => args.Rearrange(fields)));
        __builder.AddComponentParameter(14, "ChildContent", (RenderFragment<(int, DataGridField<T>)>)(context => headerBuilder =>
        {
            headerBuilder.OpenElement(15, "div");
            headerBuilder.AddAttribute(16, "class", "d-flex justify-content-between");
            headerBuilder.AddAttribute(17, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => CycleSort(context.Item2)));
            headerBuilder.AddContent(18, context.Item2.Title);

            var index = sorts.FindIndex(x => x.Field == context.Item2);
            var sort = index == -1 ? null : sorts[index];

            if (sort is { })
            {
                headerBuilder.OpenElement(19, "div");
                if (sort.Descending)
                {
                    headerBuilder.AddMarkupContent(20, "<i class=\"bi bi-chevron-down w-0\"></i>");
                }
                else
                {
                    headerBuilder.AddMarkupContent(21, "<i class=\"bi bi-chevron-up w-0\"></i>");
                }

                // The priority number appears only with several active sorts; index 1 is shown as
                // 2.
                if (sorts.Count > 1)
                {
                    headerBuilder.OpenElement(22, "sup");
                    headerBuilder.AddContent(23, index + 1);
                    headerBuilder.CloseElement();
                }
                headerBuilder.CloseElement();
            }

            headerBuilder.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.AddMarkupContent(24, "\r\n\r\n    ");

        __builder.OpenElement(25, "tbody");
        foreach (var item in GetSorted())
        {
            __builder.OpenElement(26, "tr");
            foreach (var innerItem in fields)
            {
                __builder.OpenElement(27, "td");
                // A field whose For was null has no getter and yields an empty cell.
                __builder.AddContent(28, innerItem.getter?.Invoke(item));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.CloseElement();
    }
}
