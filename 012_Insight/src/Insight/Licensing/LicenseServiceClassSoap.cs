namespace Insight.Licensing {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.ssware.com/", ConfigurationName="Licensing.LicenseServiceClassSoap")]
    public interface LicenseServiceClassSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/RecordUsage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RecordUsage(string sessionIDEncrypted, string eventNameEncrypted, string eventDataEncrypted, string usernameEncrypted, string projectNameEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/RecordFOVUsage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RecordFOVUsage(string sessionIDEncrypted, string eventNameEncrypted, string eventDataEncrypted, string usernameEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/WriteDongleData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string WriteDongleData(string serialEncrypted, string customSerialEncrypted, string hasStartDateEncrypted, string isPerpetualEncrypted, string startDateEncrypted, string endDateEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/IsDongleLocked", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string IsDongleLocked(string customSerialEncrypted, string initialLockedStateEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetChangesToDongleData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetChangesToDongleData(string customSerialEncrypted, string hasStartDateEncrypted, string isPerpetualEncrypted, string startDateEncrypted, string endDateEncrypted, string lockedEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckLicenseCodeIsActive", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckLicenseCodeIsActive(string licenseCodeEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckDemoLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckDemoLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckNormalLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckNormalLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckMachineLockedLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckMachineLockedLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/UseDemoLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string UseDemoLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckFireZoneLicensing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckFireZoneLicensing(string serialEncrypted, string zoneGUIDEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/BatchCheckFireZoneLicensing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string BatchCheckFireZoneLicensing(string serialsEncrypted, string zoneGUIDsEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CanAcceptNewFirezone", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CanAcceptNewFirezone(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/AddFireZoneToLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string AddFireZoneToLicense(string serialEncrypted, string zoneGUIDEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckDevAccess", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckDevAccess(string versionEncryptped);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetZoneParams", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetZoneParams(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/RequestRemoveZoneFromLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RequestRemoveZoneFromLicense(string zoneGUIDEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckOutNetworkLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckOutNetworkLicense(string serialEncrypted, string userInfoEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckOutNetworkLicenseWithRestrictions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckOutNetworkLicenseWithRestrictions(string serialEncrypted, string userInfoEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/PingNetworkLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string PingNetworkLicense(string serialEncrypted, string userInfoEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/ReleaseNetworkLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ReleaseNetworkLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/CheckNetworkLicenseStatuses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckNetworkLicenseStatuses(string serialsEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetFullNetworkLicenseInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetFullNetworkLicenseInfo(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetLicenseType", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetLicenseType(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetIDFromLoginDetails", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetIDFromLoginDetails(string userNameEncrypted, string passWordEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/ChangeNewUserStrategy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string ChangeNewUserStrategy(string serialsEncrypted, string strategyEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/SetUserAuthentication", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string SetUserAuthentication(string usersEncrypted, string serialsEncrypted, string statusEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/SetMachineAuthentication", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string SetMachineAuthentication(string machinesEncrypted, string serialsEncrypted, string statusEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetAllUserAuthenticationsForLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetAllUserAuthenticationsForLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetAllMachineAuthenticationsForLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetAllMachineAuthenticationsForLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/AddLicenseManagerToNetworkLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string AddLicenseManagerToNetworkLicense(string serialEncrypted, string managerIDEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/RemoveAuthenticationFromNetworkLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RemoveAuthenticationFromNetworkLicense(string serialEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetManagedLicensesForManager", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetManagedLicensesForManager(string userEncrypted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/ClearInsightCodesFromLog", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string ClearInsightCodesFromLog();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/AddLicensesToDatabase", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string AddLicensesToDatabase(string licenseCodes, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/SendUsageReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string SendUsageReport(string usageData, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/IsLicenseDisabled", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string IsLicenseDisabled(string licenseCode, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/ValidateSerial", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string ValidateSerial(string serial, string machineCodeString, string userData, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/Activate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string Activate(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/Deactivate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string Deactivate(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/ActivateRegisterFloatingLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string ActivateRegisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/ActivateDeregisterFloatingLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ActivateDeregisterFloatingLicense(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetLicenseFromProfile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetLicenseFromProfile(string profileName, string userData, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetSerialFromProfile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetSerialFromProfile(string profileName, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/RenewLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RenewLicense(string licenseCode, string userData, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/UpdateLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string UpdateLicense(string licenseCode, string userData, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/NotifyValidated", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string NotifyValidated(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/PingLicenseService", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string PingLicenseService(string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/EnableLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string EnableLicense(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/DisableLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string DisableLicense(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetServerTime", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetServerTime(string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetCurrentActivationCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetCurrentActivationCount(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/GetRemainingActivationCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetRemainingActivationCount(string licenseCode, string machineCodeString, string settingsFilePath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ssware.com/IsMachineActivated", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string IsMachineActivated(string licenseCode, string machineCodeString, string settingsFilePath);
    }
}
