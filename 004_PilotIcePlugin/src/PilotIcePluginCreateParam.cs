/*
 * Carries the repository, modifier, file provider, project names and id, plugin config, file
 * filter and check folder handed to plugin objects. databaseParameters reads through pluginConfig
 * and is null when no config is set.
 */
using System;
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using CommonPlugin;

namespace PilotIcePlugin
{
    public class PilotIcePluginCreateParam
    {
        public Guid topFolderGuid = Guid.Empty;

        public IObjectsRepository repository;
        public IObjectModifier modifier;
        public IFileProvider fileProvider;

        public string sourceProjectName;
        public string projectName;
        public Guid projectGuid;

        public DataBaseCom.DatabaseParameters databaseParameters { get { return pluginConfig != null ? pluginConfig.databaseParameters : null; } }

        public CoreCom.PluginConfig pluginConfig;

        public List<string> filesFilter;

        public string checkFolder;
    }
}
