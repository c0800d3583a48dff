namespace Insight.Licensing {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LicenseServiceClassSoapClient : System.ServiceModel.ClientBase<LicenseServiceClassSoap>, LicenseServiceClassSoap {
        
        public LicenseServiceClassSoapClient() {
        }
        
        public LicenseServiceClassSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicenseServiceClassSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseServiceClassSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseServiceClassSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }







        public string RecordUsage(string sessionIDEncrypted, string eventNameEncrypted, string eventDataEncrypted, string usernameEncrypted, string projectNameEncrypted) {
            return base.Channel.RecordUsage(sessionIDEncrypted, eventNameEncrypted, eventDataEncrypted, usernameEncrypted, projectNameEncrypted);
        }
        
        public string RecordFOVUsage(string sessionIDEncrypted, string eventNameEncrypted, string eventDataEncrypted, string usernameEncrypted) {
            return base.Channel.RecordFOVUsage(sessionIDEncrypted, eventNameEncrypted, eventDataEncrypted, usernameEncrypted);
        }

        public string WriteDongleData(string serialEncrypted, string customSerialEncrypted, string hasStartDateEncrypted, string isPerpetualEncrypted, string startDateEncrypted, string endDateEncrypted) {
            return base.Channel.WriteDongleData(serialEncrypted, customSerialEncrypted, hasStartDateEncrypted, isPerpetualEncrypted, startDateEncrypted, endDateEncrypted);
        }
        
        public string IsDongleLocked(string customSerialEncrypted, string initialLockedStateEncrypted) {
            return base.Channel.IsDongleLocked(customSerialEncrypted, initialLockedStateEncrypted);
        }
        
        public string GetChangesToDongleData(string customSerialEncrypted, string hasStartDateEncrypted, string isPerpetualEncrypted, string startDateEncrypted, string endDateEncrypted, string lockedEncrypted) {
            return base.Channel.GetChangesToDongleData(customSerialEncrypted, hasStartDateEncrypted, isPerpetualEncrypted, startDateEncrypted, endDateEncrypted, lockedEncrypted);
        }
        
        public string CheckLicenseCodeIsActive(string licenseCodeEncrypted) {
            return base.Channel.CheckLicenseCodeIsActive(licenseCodeEncrypted);
        }
        
        public string CheckDemoLicense(string serialEncrypted) {
            return base.Channel.CheckDemoLicense(serialEncrypted);
        }
        
        public string CheckNormalLicense(string serialEncrypted) {
            return base.Channel.CheckNormalLicense(serialEncrypted);
        }
        
        public string CheckMachineLockedLicense(string serialEncrypted) {
            return base.Channel.CheckMachineLockedLicense(serialEncrypted);
        }
        
        public string UseDemoLicense(string serialEncrypted) {
            return base.Channel.UseDemoLicense(serialEncrypted);
        }

        public string CheckFireZoneLicensing(string serialEncrypted, string zoneGUIDEncrypted) {
            return base.Channel.CheckFireZoneLicensing(serialEncrypted, zoneGUIDEncrypted);
        }
        
        public string BatchCheckFireZoneLicensing(string serialsEncrypted, string zoneGUIDsEncrypted) {
            return base.Channel.BatchCheckFireZoneLicensing(serialsEncrypted, zoneGUIDsEncrypted);
        }
        
        public string CanAcceptNewFirezone(string serialEncrypted) {
            return base.Channel.CanAcceptNewFirezone(serialEncrypted);
        }
        
        public string AddFireZoneToLicense(string serialEncrypted, string zoneGUIDEncrypted) {
            return base.Channel.AddFireZoneToLicense(serialEncrypted, zoneGUIDEncrypted);
        }

        public string CheckDevAccess(string versionEncryptped) {
            return base.Channel.CheckDevAccess(versionEncryptped);
        }

        public string GetZoneParams(string serialEncrypted) {
            return base.Channel.GetZoneParams(serialEncrypted);
        }
        
        public string RequestRemoveZoneFromLicense(string zoneGUIDEncrypted) {
            return base.Channel.RequestRemoveZoneFromLicense(zoneGUIDEncrypted);
        }
        
        public string CheckOutNetworkLicense(string serialEncrypted, string userInfoEncrypted) {
            return base.Channel.CheckOutNetworkLicense(serialEncrypted, userInfoEncrypted);
        }
        
        public string CheckOutNetworkLicenseWithRestrictions(string serialEncrypted, string userInfoEncrypted) {
            return base.Channel.CheckOutNetworkLicenseWithRestrictions(serialEncrypted, userInfoEncrypted);
        }
        
        public string PingNetworkLicense(string serialEncrypted, string userInfoEncrypted) {
            return base.Channel.PingNetworkLicense(serialEncrypted, userInfoEncrypted);
        }
        
        public void ReleaseNetworkLicense(string serialEncrypted) {
            base.Channel.ReleaseNetworkLicense(serialEncrypted);
        }

        public string CheckNetworkLicenseStatuses(string serialsEncrypted) {
            return base.Channel.CheckNetworkLicenseStatuses(serialsEncrypted);
        }

        public string GetFullNetworkLicenseInfo(string serialEncrypted) {
            return base.Channel.GetFullNetworkLicenseInfo(serialEncrypted);
        }
        
        public string GetLicenseType(string serialEncrypted) {
            return base.Channel.GetLicenseType(serialEncrypted);
        }

        public string GetIDFromLoginDetails(string userNameEncrypted, string passWordEncrypted) {
            return base.Channel.GetIDFromLoginDetails(userNameEncrypted, passWordEncrypted);
        }
        
        public string ChangeNewUserStrategy(string serialsEncrypted, string strategyEncrypted) {
            return base.Channel.ChangeNewUserStrategy(serialsEncrypted, strategyEncrypted);
        }
        
        public string SetUserAuthentication(string usersEncrypted, string serialsEncrypted, string statusEncrypted) {
            return base.Channel.SetUserAuthentication(usersEncrypted, serialsEncrypted, statusEncrypted);
        }
        
        public string SetMachineAuthentication(string machinesEncrypted, string serialsEncrypted, string statusEncrypted) {
            return base.Channel.SetMachineAuthentication(machinesEncrypted, serialsEncrypted, statusEncrypted);
        }
        
        public string GetAllUserAuthenticationsForLicense(string serialEncrypted) {
            return base.Channel.GetAllUserAuthenticationsForLicense(serialEncrypted);
        }
        
        public string GetAllMachineAuthenticationsForLicense(string serialEncrypted) {
            return base.Channel.GetAllMachineAuthenticationsForLicense(serialEncrypted);
        }
        
        public string AddLicenseManagerToNetworkLicense(string serialEncrypted, string managerIDEncrypted) {
            return base.Channel.AddLicenseManagerToNetworkLicense(serialEncrypted, managerIDEncrypted);
        }
        
        public string RemoveAuthenticationFromNetworkLicense(string serialEncrypted) {
            return base.Channel.RemoveAuthenticationFromNetworkLicense(serialEncrypted);
        }
        
        public string GetManagedLicensesForManager(string userEncrypted) {
            return base.Channel.GetManagedLicensesForManager(userEncrypted);
        }

        public string ClearInsightCodesFromLog() {
            return base.Channel.ClearInsightCodesFromLog();
        }
        
        public string AddLicensesToDatabase(string licenseCodes, string settingsFilePath) {
            return base.Channel.AddLicensesToDatabase(licenseCodes, settingsFilePath);
        }
        
        public string SendUsageReport(string usageData, string settingsFilePath) {
            return base.Channel.SendUsageReport(usageData, settingsFilePath);
        }

        public string IsLicenseDisabled(string licenseCode, string settingsFilePath) {
            return base.Channel.IsLicenseDisabled(licenseCode, settingsFilePath);
        }
        
        public string ValidateSerial(string serial, string machineCodeString, string userData, string settingsFilePath) {
            return base.Channel.ValidateSerial(serial, machineCodeString, userData, settingsFilePath);
        }
        
        public string Activate(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.Activate(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string Deactivate(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.Deactivate(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string ActivateRegisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.ActivateRegisterFloatingLicense(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public void ActivateDeregisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath) {
            base.Channel.ActivateDeregisterFloatingLicense(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string GetLicenseFromProfile(string profileName, string userData, string machineCodeString, string settingsFilePath) {
            return base.Channel.GetLicenseFromProfile(profileName, userData, machineCodeString, settingsFilePath);
        }
        
        public string GetSerialFromProfile(string profileName, string settingsFilePath) {
            return base.Channel.GetSerialFromProfile(profileName, settingsFilePath);
        }
        
        public string RenewLicense(string licenseCode, string userData, string machineCodeString, string settingsFilePath) {
            return base.Channel.RenewLicense(licenseCode, userData, machineCodeString, settingsFilePath);
        }
        
        public string UpdateLicense(string licenseCode, string userData, string machineCodeString, string settingsFilePath) {
            return base.Channel.UpdateLicense(licenseCode, userData, machineCodeString, settingsFilePath);
        }
        
        public string NotifyValidated(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.NotifyValidated(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string PingLicenseService(string settingsFilePath) {
            return base.Channel.PingLicenseService(settingsFilePath);
        }
        
        public string EnableLicense(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.EnableLicense(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string DisableLicense(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.DisableLicense(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string GetServerTime(string settingsFilePath) {
            return base.Channel.GetServerTime(settingsFilePath);
        }
        
        public string GetCurrentActivationCount(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.GetCurrentActivationCount(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string GetRemainingActivationCount(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.GetRemainingActivationCount(licenseCode, machineCodeString, settingsFilePath);
        }
        
        public string IsMachineActivated(string licenseCode, string machineCodeString, string settingsFilePath) {
            return base.Channel.IsMachineActivated(licenseCode, machineCodeString, settingsFilePath);
        }
    }
}
