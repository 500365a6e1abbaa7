namespace TfsBuild
{
	using System;
	using System.Activities;
	using System.Activities.XamlIntegration;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Reflection;
	using System.IO;
	using System.Xaml;
	using System.Xml;
	using Microsoft.TeamFoundation.Build.Workflow.Activities;
	using Microsoft.TeamFoundation.Build.Workflow;
	using XamlStaticHelperNamespace;

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class Process : System.Activities.Activity
		, System.ComponentModel.ISupportInitialize
	{
		private bool _contentLoaded;
		private System.Activities.InArgument<string> _BuildNumberFormat;
		private System.Activities.InArgument<Microsoft.TeamFoundation.Build.Workflow.Activities.AgentSettings> _AgentSettings;
		private System.Activities.InArgument<Microsoft.TeamFoundation.Build.Workflow.BuildVerbosity> _Verbosity;
		private System.Activities.InArgument<string[]> _OuputRepositoryUrls;
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
		public Process()
		{
			this.InitializeComponent();
		}
		
		public System.Activities.InArgument<string> BuildNumberFormat
		{
			get
			{
				return this._BuildNumberFormat;
			}
			set
			{
				this._BuildNumberFormat = value;
			}
		}
		
		public System.Activities.InArgument<Microsoft.TeamFoundation.Build.Workflow.Activities.AgentSettings> AgentSettings
		{
			get
			{
				return this._AgentSettings;
			}
			set
			{
				this._AgentSettings = value;
			}
		}
		
		public System.Activities.InArgument<Microsoft.TeamFoundation.Build.Workflow.BuildVerbosity> Verbosity
		{
			get
			{
				return this._Verbosity;
			}
			set
			{
				this._Verbosity = value;
			}
		}
		
		[System.Activities.RequiredArgumentAttribute()]
		public System.Activities.InArgument<string[]> OuputRepositoryUrls
		{
			get
			{
				return this._OuputRepositoryUrls;
			}
			set
			{
				this._OuputRepositoryUrls = value;
			}
		}
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
		public void InitializeComponent()
		{
			if ((this._contentLoaded == true))
			{
				return;
			}
			this._contentLoaded = true;
			bool isInitialized = false;
			this.BeforeInitializeComponent(ref isInitialized);
			if ((isInitialized == true))
			{
				return;
			}
			string resourceName = this.FindResource();
			System.IO.Stream stream = typeof(Process).Assembly.GetManifestResourceStream(resourceName);
			System.Xml.XmlReader reader = null;
			System.Xaml.XamlReader xamlReader = null;
			System.Xaml.XamlObjectWriter xamlWriter = null;
			try
			{
				System.Xaml.XamlSchemaContext schemaContext = XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
				reader = System.Xml.XmlReader.Create(stream);
				System.Xaml.XamlXmlReaderSettings readerSettings = new System.Xaml.XamlXmlReaderSettings();
				readerSettings.LocalAssembly = System.Reflection.Assembly.GetExecutingAssembly();
				readerSettings.AllowProtectedMembersOnRoot = true;
				xamlReader = new System.Xaml.XamlXmlReader(reader, schemaContext, readerSettings);
				System.Xaml.XamlObjectWriterSettings writerSettings = new System.Xaml.XamlObjectWriterSettings();
				writerSettings.RootObjectInstance = this;
				writerSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(Process));
				xamlWriter = new System.Xaml.XamlObjectWriter(schemaContext, writerSettings);
				System.Xaml.XamlServices.Transform(xamlReader, xamlWriter);
			}
			finally
			{
				if ((reader != null))
				{
					((System.IDisposable)(reader)).Dispose();
				}
				if ((xamlReader != null))
				{
					((System.IDisposable)(xamlReader)).Dispose();
				}
				if ((xamlWriter != null))
				{
					((System.IDisposable)(xamlWriter)).Dispose();
				}
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
		private string FindResource()
		{
			// must locate resource by name: ".Git.MirrorRepository.NoCompile.Template.g.xaml" or "Git.MirrorRepository.NoCompile.Template.g.xaml"
			string[] resourceNames = typeof(Process).Assembly.GetManifestResourceNames();
			for (int i = 0; (i < resourceNames.Length); i = (i + 1))
			{
				string resourceName = resourceNames[i];
				if ((resourceName.Contains(".Git.MirrorRepository.NoCompile.Template.g.xaml") || resourceName.Equals("Git.MirrorRepository.NoCompile.Template.g.xaml")))
				{
					return resourceName;
				}
			}
			throw new System.InvalidOperationException("Resource not found.");
		}
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
		void System.ComponentModel.ISupportInitialize.BeginInit()
		{
		}
		
		[System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
		void System.ComponentModel.ISupportInitialize.EndInit()
		{
			this.InitializeComponent();
		}
		
		private void BeforeInitializeComponent(ref bool isInitialized)
		{
			if (isInitialized)
			{
				return;
			}
			System.Activities.XamlIntegration.ActivityXamlServices.InitializeComponent(typeof(Process), this);
			isInitialized = true;
		}
	}
}
