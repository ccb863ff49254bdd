/*
 * Describes one grid column. It compiles For into the getter the grid uses for sorting and cells,
 * and names the column from the expression when Title is null. It registers with the cascading
 * DataGrid, moves that registration if the grid instance changes, and removes it on dispose. It
 * renders nothing itself.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Lists;

public class DataGridField<T> : ComponentBase, IDisposable
{
    [Parameter]
    public required Expression<Func<T, object>> For { get; set; }

    [Parameter]
    public required string Title { get; set; }

    [CascadingParameter]
    public required DataGrid<T> Grid { get; set; }

    public Func<T, object?>? getter;
    DataGrid<T>? oldGrid;

    protected override void OnInitialized()
    {
        Subscribe();
    }

    protected override void OnParametersSet()
    {
        getter = For?.Compile();
        Title ??= new Visitor().GetName(For);
        Subscribe();
    }

    void Subscribe()
    {
        // Runs on initialization and on every parameter set; this check keeps repeated calls from
        // re-registering.
        if (oldGrid == Grid)
            return;

        oldGrid?.Unsubscribe(this);
        Grid?.Subscribe(this);
        oldGrid = Grid;
    }

    public void Dispose()
    {
        Grid?.Unsubscribe(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }

    class Visitor : ExpressionVisitor
    {
        public string? TopPick;
        public string? SecondPick;

        public string GetName(Expression expression)
        {
            TopPick = SecondPick = null;
            Visit(expression);
            return TopPick ?? SecondPick!;
        }

        /// <summary>
        /// Returning without visiting children keeps the outermost member, so x =&gt; x.A.B yields
        /// B.
        /// </summary>
        protected override Expression VisitMember(MemberExpression node)
        {
            TopPick = node.Member.Name;
            return node;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // ToString is only a fallback name: visiting continues, so x => x.Count.ToString()
            // yields Count. Any other method call names the column.
            if (node.Method.Name == nameof(ToString))
            {
                SecondPick = node.Method.Name;
                return base.VisitMethodCall(node);
            }

            TopPick = node.Method.Name;
            return node;
        }
    }
}
