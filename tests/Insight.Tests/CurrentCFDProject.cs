using System;
using Insight.CFD;

namespace Insight.Tests
{
    /// <summary>
    /// Makes a new inFlux project with default CFD settings the current project, under a new app
    /// setup, and puts back the previous ones when disposed.
    /// </summary>
    sealed class CurrentCFDProject : IDisposable
    {
        readonly InsightAppSetup setup = InsightAppSetup.Singleton;
        readonly Project project = Project.Current;

        public CurrentCFDProject()
        {
            InsightAppSetup.Singleton = new InsightAppSetup();
            var cfd = new InFlux.Project();
            Project.Current = cfd;
            cfd.ProjectSettings = new CFDProjectOptions();
        }

        public void Dispose()
        {
            InsightAppSetup.Singleton = setup;
            Project.Current = project;
        }
    }
}
