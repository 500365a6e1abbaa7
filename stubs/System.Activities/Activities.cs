// Stand-in for Windows Workflow Foundation (System.Activities), which Mono does not have: the members that the
// build activity and the mirror template call, and a small engine that runs an activity tree in order.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Xaml;

namespace System.Activities
{
    /// <summary>An activity; one with an Implementation runs it with its own arguments in scope.</summary>
    public class Activity
    {
        public Activity Implementation { get; set; }

        internal virtual void Run(ActivityContext context)
        {
            ActivityContext scope = new ActivityContext(context.Extensions);
            foreach (PropertyInfo property in this.GetType().GetProperties())
            {
                if (property.GetValue(this) is InArgument argument)
                {
                    scope = new ActivityContext(context.Extensions, scope, property.Name, argument.Evaluate(context));
                }
            }
            this.Implementation.Run(scope);
        }
    }

    /// <summary>An activity that gives a value.</summary>
    public abstract class Activity<TResult> : Activity
    {
        internal abstract TResult Evaluate(ActivityContext context);
    }

    /// <summary>The host's extensions and the names in scope where an activity runs.</summary>
    public class ActivityContext
    {
        private readonly ActivityContext parent;
        private readonly string name;
        private readonly object value;

        internal ActivityContext(IList<object> extensions, ActivityContext parent = null, string name = null, object value = null)
        {
            this.Extensions = extensions;
            this.parent = parent;
            this.name = name;
            this.value = value;
        }

        internal IList<object> Extensions { get; }

        public T GetExtension<T>() => this.Extensions.OfType<T>().FirstOrDefault();

        internal object Lookup(string name)
        {
            for (ActivityContext scope = this; scope != null; scope = scope.parent)
            {
                if (scope.name == name)
                {
                    return scope.value;
                }
            }
            throw new InvalidOperationException("'" + name + "' is not in scope.");
        }
    }

    public sealed class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext(ActivityContext context) : base(context.Extensions, context)
        {
        }
    }

    public sealed class CodeActivityMetadata
    {
    }

    /// <summary>An activity whose work is its Execute method.</summary>
    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        protected virtual void CacheMetadata(CodeActivityMetadata metadata)
        {
        }

        internal override void Run(ActivityContext context) => this.Execute(new CodeActivityContext(context));
    }

    public abstract class InArgument
    {
        internal abstract object Evaluate(ActivityContext context);
    }

    /// <summary>An input: a value the host sets, or an expression evaluated where the activity runs.</summary>
    [ContentProperty("Expression")]
    public sealed class InArgument<T> : InArgument
    {
        private readonly T value;

        public InArgument()
        {
        }

        public InArgument(T value)
        {
            this.value = value;
        }

        public Activity<T> Expression { get; set; }

        public T Get(ActivityContext context) => this.Expression == null ? this.value : this.Expression.Evaluate(context);

        internal override object Evaluate(ActivityContext context) => this.Get(context);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }

    /// <summary>A handler activity run with one named argument.</summary>
    [ContentProperty("Handler")]
    public sealed class ActivityAction<T>
    {
        public DelegateInArgument<T> Argument { get; set; }

        public Activity Handler { get; set; }
    }

    public sealed class DelegateInArgument<T>
    {
        public string Name { get; set; }
    }

    /// <summary>Runs an activity to its end, with the host's extensions.</summary>
    public sealed class WorkflowInvoker
    {
        private readonly Activity workflow;

        public WorkflowInvoker(Activity workflow)
        {
            this.workflow = workflow;
        }

        public IList<object> Extensions { get; } = new List<object>();

        public void Invoke() => this.workflow.Run(new ActivityContext(this.Extensions));
    }
}

namespace System.Activities.Statements
{
    /// <summary>Runs its body once for each value, the value bound to the body's argument.</summary>
    [ContentProperty("Body")]
    public sealed class ForEach<T> : Activity
    {
        public InArgument<IEnumerable<T>> Values { get; set; }

        public ActivityAction<T> Body { get; set; }

        internal override void Run(ActivityContext context)
        {
            foreach (T item in this.Values.Get(context))
            {
                this.Body.Handler.Run(new ActivityContext(context.Extensions, context, this.Body.Argument.Name, item));
            }
        }
    }
}

namespace System.Activities.XamlIntegration
{
    public static class ActivityXamlServices
    {
        /// <summary>Loads the XAML resource of componentType's assembly whose root is componentType into componentInstance.</summary>
        public static void InitializeComponent(Type componentType, object componentInstance)
        {
            Assembly assembly = componentType.Assembly;
            XamlSchemaContext schemaContext = new XamlSchemaContext();
            XamlXmlReaderSettings settings = new XamlXmlReaderSettings { LocalAssembly = assembly };
            foreach (string resourceName in assembly.GetManifestResourceNames().Where(name => name.EndsWith(".xaml")))
            {
                using (XamlXmlReader reader = new XamlXmlReader(assembly.GetManifestResourceStream(resourceName), schemaContext, settings))
                {
                    while (reader.Read() && reader.NodeType != XamlNodeType.StartObject)
                    {
                    }
                    if (reader.Type?.UnderlyingType != componentType)
                    {
                        continue;
                    }
                }
                using (XamlXmlReader reader = new XamlXmlReader(assembly.GetManifestResourceStream(resourceName), schemaContext, settings))
                {
                    XamlServices.Transform(reader, new XamlObjectWriter(schemaContext, new XamlObjectWriterSettings { RootObjectInstance = componentInstance }));
                }
                return;
            }
            throw new InvalidOperationException("No XAML resource has a " + componentType + " root.");
        }
    }
}

namespace Microsoft.CSharp.Activities
{
    /// <summary>A C# expression; here only the name of an argument in scope.</summary>
    [ContentProperty("ExpressionText")]
    public sealed class CSharpValue<TResult> : System.Activities.Activity<TResult>
    {
        public string ExpressionText { get; set; }

        internal override TResult Evaluate(System.Activities.ActivityContext context) => (TResult)context.Lookup(this.ExpressionText.Trim());
    }
}
