namespace DorreLin.Resources {
    using System.Reflection;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DorreLin.Resources.StringResources", typeof(StringResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string IDS_ABLAUF {
            get {
                return ResourceManager.GetString("IDS_ABLAUF", resourceCulture);
            }
        }
        
        internal static string IDS_BB_TAU_CORR {
            get {
                return ResourceManager.GetString("IDS_BB_TAU_CORR", resourceCulture);
            }
        }
        
        internal static string IDS_BEDIENPULT {
            get {
                return ResourceManager.GetString("IDS_BEDIENPULT", resourceCulture);
            }
        }
        
        internal static string IDS_DISKSPACE {
            get {
                return ResourceManager.GetString("IDS_DISKSPACE", resourceCulture);
            }
        }
        
        internal static string IDS_FEHLERKANAL {
            get {
                return ResourceManager.GetString("IDS_FEHLERKANAL", resourceCulture);
            }
        }
        
        internal static string IDS_FFSYSTEM {
            get {
                return ResourceManager.GetString("IDS_FFSYSTEM", resourceCulture);
            }
        }
        
        internal static string IDS_KAMERACONNECT {
            get {
                return ResourceManager.GetString("IDS_KAMERACONNECT", resourceCulture);
            }
        }
        
        internal static string IDS_KAMERATEMP {
            get {
                return ResourceManager.GetString("IDS_KAMERATEMP", resourceCulture);
            }
        }
        
        internal static string IDS_LINE_INIT {
            get {
                return ResourceManager.GetString("IDS_LINE_INIT", resourceCulture);
            }
        }
        
        internal static string IDS_SENSORTEMP {
            get {
                return ResourceManager.GetString("IDS_SENSORTEMP", resourceCulture);
            }
        }
        
        internal static string IDS_SNK {
            get {
                return ResourceManager.GetString("IDS_SNK", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_ALARM {
            get {
                return ResourceManager.GetString("IDS_STATUS_ALARM", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_ANFAHREN {
            get {
                return ResourceManager.GetString("IDS_STATUS_ANFAHREN", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_CHECK_START_PRUEFEN {
            get {
                return ResourceManager.GetString("IDS_STATUS_CHECK_START_PRUEFEN", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_MANUALMODE_EXT {
            get {
                return ResourceManager.GetString("IDS_STATUS_MANUALMODE_EXT", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_MANUALMODE_INT {
            get {
                return ResourceManager.GetString("IDS_STATUS_MANUALMODE_INT", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_NOTENEABLED {
            get {
                return ResourceManager.GetString("IDS_STATUS_NOTENEABLED", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_PRUEFEN {
            get {
                return ResourceManager.GetString("IDS_STATUS_PRUEFEN", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_REFFAHRT {
            get {
                return ResourceManager.GetString("IDS_STATUS_REFFAHRT", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_REFREFMESSUNG_BB_ENDE {
            get {
                return ResourceManager.GetString("IDS_STATUS_REFREFMESSUNG_BB_ENDE", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_REFREFMESSUNG_BB_PRUEFEN {
            get {
                return ResourceManager.GetString("IDS_STATUS_REFREFMESSUNG_BB_PRUEFEN", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_REFREFMESSUNG_BB_READY {
            get {
                return ResourceManager.GetString("IDS_STATUS_REFREFMESSUNG_BB_READY", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_SETUPMODE {
            get {
                return ResourceManager.GetString("IDS_STATUS_SETUPMODE", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_START {
            get {
                return ResourceManager.GetString("IDS_STATUS_START", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_VORALARM {
            get {
                return ResourceManager.GetString("IDS_STATUS_VORALARM", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_WAITAFTERQUIT {
            get {
                return ResourceManager.GetString("IDS_STATUS_WAITAFTERQUIT", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_WAITFORQUIT {
            get {
                return ResourceManager.GetString("IDS_STATUS_WAITFORQUIT", resourceCulture);
            }
        }
        
        internal static string IDS_STATUS_WAITFORSTART {
            get {
                return ResourceManager.GetString("IDS_STATUS_WAITFORSTART", resourceCulture);
            }
        }
        
        internal static string IDS_STEUERUNG {
            get {
                return ResourceManager.GetString("IDS_STEUERUNG", resourceCulture);
            }
        }
        
        internal static string IDS_UNTERVERTEILUNG_AIR {
            get {
                return ResourceManager.GetString("IDS_UNTERVERTEILUNG_AIR", resourceCulture);
            }
        }
        
        internal static string IDS_UNTERVERTEILUNG_STATE {
            get {
                return ResourceManager.GetString("IDS_UNTERVERTEILUNG_STATE", resourceCulture);
            }
        }
        
        internal static string IDS_UNTERVERTEILUNG_TEMP {
            get {
                return ResourceManager.GetString("IDS_UNTERVERTEILUNG_TEMP", resourceCulture);
            }
        }
        
        internal static string IDS_USV {
            get {
                return ResourceManager.GetString("IDS_USV", resourceCulture);
            }
        }
        
        internal static string IDS_VISCAM {
            get {
                return ResourceManager.GetString("IDS_VISCAM", resourceCulture);
            }
        }
        
        internal static string DorreLin_Button_Cancel {
            get {
                return ResourceManager.GetString("DorreLin_Button_Cancel", resourceCulture);
            }
        }
        
        internal static string DorreLin_ConnectionStatus_Error {
            get {
                return ResourceManager.GetString("DorreLin_ConnectionStatus_Error", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_Copyright {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_Copyright", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_Email {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_Email", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_Internet {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_Internet", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_Privacy {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_Privacy", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_PrivacyLink {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_PrivacyLink", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_Title {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_InfoPage_Version {
            get {
                return ResourceManager.GetString("DorreLin_InfoPage_Version", resourceCulture);
            }
        }
        
        internal static string DorreLin_InitPage_Button_Done {
            get {
                return ResourceManager.GetString("DorreLin_InitPage_Button_Done", resourceCulture);
            }
        }
        
        internal static string DorreLin_InitPage_Info {
            get {
                return ResourceManager.GetString("DorreLin_InitPage_Info", resourceCulture);
            }
        }
        
        internal static string DorreLin_InitPage_Label_Title {
            get {
                return ResourceManager.GetString("DorreLin_InitPage_Label_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_IPEntry_PickerDNS {
            get {
                return ResourceManager.GetString("DorreLin_IPEntry_PickerDNS", resourceCulture);
            }
        }
        
        internal static string DorreLin_IPEntry_PickerIP {
            get {
                return ResourceManager.GetString("DorreLin_IPEntry_PickerIP", resourceCulture);
            }
        }
        
        internal static string DorreLin_IPEntry_PickerTitle {
            get {
                return ResourceManager.GetString("DorreLin_IPEntry_PickerTitle", resourceCulture);
            }
        }
        
        internal static string DorreLin_Item_Delete {
            get {
                return ResourceManager.GetString("DorreLin_Item_Delete", resourceCulture);
            }
        }
        
        internal static string DorreLin_Label_Camera {
            get {
                return ResourceManager.GetString("DorreLin_Label_Camera", resourceCulture);
            }
        }
        
        internal static string DorreLin_Label_LineNumber {
            get {
                return ResourceManager.GetString("DorreLin_Label_LineNumber", resourceCulture);
            }
        }
        
        internal static string DorreLin_Label_Sector {
            get {
                return ResourceManager.GetString("DorreLin_Label_Sector", resourceCulture);
            }
        }
        
        internal static string DorreLin_Label_SNK {
            get {
                return ResourceManager.GetString("DorreLin_Label_SNK", resourceCulture);
            }
        }
        
        internal static string DorreLin_Label_System {
            get {
                return ResourceManager.GetString("DorreLin_Label_System", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineNavigation_IRLiveImage {
            get {
                return ResourceManager.GetString("DorreLin_LineNavigation_IRLiveImage", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineNavigation_Map {
            get {
                return ResourceManager.GetString("DorreLin_LineNavigation_Map", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineNavigation_Panorama {
            get {
                return ResourceManager.GetString("DorreLin_LineNavigation_Panorama", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineNavigation_SektorOV {
            get {
                return ResourceManager.GetString("DorreLin_LineNavigation_SektorOV", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineNavigation_SektorOVVis {
            get {
                return ResourceManager.GetString("DorreLin_LineNavigation_SektorOVVis", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineNavigation_VisLiveImage {
            get {
                return ResourceManager.GetString("DorreLin_LineNavigation_VisLiveImage", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineStatus_Label_Back {
            get {
                return ResourceManager.GetString("DorreLin_LineStatus_Label_Back", resourceCulture);
            }
        }
        
        internal static string DorreLin_LineStatus_Label_Title {
            get {
                return ResourceManager.GetString("DorreLin_LineStatus_Label_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Button_Connect {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Button_Connect", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Entry_DynDNS {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Entry_DynDNS", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Entry_ServerIP {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Entry_ServerIP", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Label_Connection {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Label_Connection", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Label_Help {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Label_Help", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Label_Password {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Label_Password", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Label_Server {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Label_Server", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Label_ServerIP {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Label_ServerIP", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Label_UserName {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Label_UserName", resourceCulture);
            }
        }
        
        internal static string DorreLin_LoginView_Picker_UserLevel {
            get {
                return ResourceManager.GetString("DorreLin_LoginView_Picker_UserLevel", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_DeleteNotifications_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_DeleteNotifications_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_DeleteNotifications_Title {
            get {
                return ResourceManager.GetString("DorreLin_Message_DeleteNotifications_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Eingabe_SetTourPos {
            get {
                return ResourceManager.GetString("DorreLin_Message_Eingabe_SetTourPos", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Eingabe_SetTourPosFromPan {
            get {
                return ResourceManager.GetString("DorreLin_Message_Eingabe_SetTourPosFromPan", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Eingabe_Title {
            get {
                return ResourceManager.GetString("DorreLin_Message_Eingabe_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Error_Firebase {
            get {
                return ResourceManager.GetString("DorreLin_Message_Error_Firebase", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_GooglePlayError {
            get {
                return ResourceManager.GetString("DorreLin_Message_GooglePlayError", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_InfoTitle {
            get {
                return ResourceManager.GetString("DorreLin_Message_InfoTitle", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_InfoToken {
            get {
                return ResourceManager.GetString("DorreLin_Message_InfoToken", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_InfoTokenAll {
            get {
                return ResourceManager.GetString("DorreLin_Message_InfoTokenAll", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_InfoTokenOthers {
            get {
                return ResourceManager.GetString("DorreLin_Message_InfoTokenOthers", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Mode_Auto_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_Mode_Auto_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Mode_Manu_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_Mode_Manu_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Mode_Title {
            get {
                return ResourceManager.GetString("DorreLin_Message_Mode_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_ModeBlocked_Manu_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_ModeBlocked_Manu_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_ModeBlocked_Setup_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_ModeBlocked_Setup_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_ModeBlocked_Title {
            get {
                return ResourceManager.GetString("DorreLin_Message_ModeBlocked_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_No {
            get {
                return ResourceManager.GetString("DorreLin_Message_No", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_NoData {
            get {
                return ResourceManager.GetString("DorreLin_Message_NoData", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_NoError {
            get {
                return ResourceManager.GetString("DorreLin_Message_NoError", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_NotificationAuthorization_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_NotificationAuthorization_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_NotificationAuthorization_Title {
            get {
                return ResourceManager.GetString("DorreLin_Message_NotificationAuthorization_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Quit_Text {
            get {
                return ResourceManager.GetString("DorreLin_Message_Quit_Text", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Quit_Text_All {
            get {
                return ResourceManager.GetString("DorreLin_Message_Quit_Text_All", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Quit_Title {
            get {
                return ResourceManager.GetString("DorreLin_Message_Quit_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Title_Error {
            get {
                return ResourceManager.GetString("DorreLin_Message_Title_Error", resourceCulture);
            }
        }
        
        internal static string DorreLin_Message_Yes {
            get {
                return ResourceManager.GetString("DorreLin_Message_Yes", resourceCulture);
            }
        }
        
        internal static string DorreLin_Mode_Auto {
            get {
                return ResourceManager.GetString("DorreLin_Mode_Auto", resourceCulture);
            }
        }
        
        internal static string DorreLin_Mode_Manu_Ext {
            get {
                return ResourceManager.GetString("DorreLin_Mode_Manu_Ext", resourceCulture);
            }
        }
        
        internal static string DorreLin_Mode_Manu_Int {
            get {
                return ResourceManager.GetString("DorreLin_Mode_Manu_Int", resourceCulture);
            }
        }
        
        internal static string DorreLin_Mode_Setup {
            get {
                return ResourceManager.GetString("DorreLin_Mode_Setup", resourceCulture);
            }
        }
        
        internal static string DorreLin_NotificationPage_Delete {
            get {
                return ResourceManager.GetString("DorreLin_NotificationPage_Delete", resourceCulture);
            }
        }
        
        internal static string DorreLin_NotificationPage_Empty {
            get {
                return ResourceManager.GetString("DorreLin_NotificationPage_Empty", resourceCulture);
            }
        }
        
        internal static string DorreLin_NotificationPage_Title {
            get {
                return ResourceManager.GetString("DorreLin_NotificationPage_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_ServerPicker_NoServers {
            get {
                return ResourceManager.GetString("DorreLin_ServerPicker_NoServers", resourceCulture);
            }
        }
        
        internal static string DorreLin_ServerPicker_Title {
            get {
                return ResourceManager.GetString("DorreLin_ServerPicker_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_AppID {
            get {
                return ResourceManager.GetString("DorreLin_Settings_AppID", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_AppName {
            get {
                return ResourceManager.GetString("DorreLin_Settings_AppName", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_AppName_Placeholder {
            get {
                return ResourceManager.GetString("DorreLin_Settings_AppName_Placeholder", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_Bildfrequenz {
            get {
                return ResourceManager.GetString("DorreLin_Settings_Bildfrequenz", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_CompressionRate {
            get {
                return ResourceManager.GetString("DorreLin_Settings_CompressionRate", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_CompressionRateImage {
            get {
                return ResourceManager.GetString("DorreLin_Settings_CompressionRateImage", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_CompressionRateMap {
            get {
                return ResourceManager.GetString("DorreLin_Settings_CompressionRateMap", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_CompressionRatePanorama {
            get {
                return ResourceManager.GetString("DorreLin_Settings_CompressionRatePanorama", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_Error_CompressionRateValue {
            get {
                return ResourceManager.GetString("DorreLin_Settings_Error_CompressionRateValue", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_Error_Title {
            get {
                return ResourceManager.GetString("DorreLin_Settings_Error_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_Firebase {
            get {
                return ResourceManager.GetString("DorreLin_Settings_Firebase", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_InfoFirebase {
            get {
                return ResourceManager.GetString("DorreLin_Settings_InfoFirebase", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_InfoID {
            get {
                return ResourceManager.GetString("DorreLin_Settings_InfoID", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_Section_Transmission {
            get {
                return ResourceManager.GetString("DorreLin_Settings_Section_Transmission", resourceCulture);
            }
        }
        
        internal static string DorreLin_Settings_Title {
            get {
                return ResourceManager.GetString("DorreLin_Settings_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_Status {
            get {
                return ResourceManager.GetString("DorreLin_Status", resourceCulture);
            }
        }
        
        internal static string DorreLin_Status_Error {
            get {
                return ResourceManager.GetString("DorreLin_Status_Error", resourceCulture);
            }
        }
        
        internal static string DorreLin_Status_MainAlarm {
            get {
                return ResourceManager.GetString("DorreLin_Status_MainAlarm", resourceCulture);
            }
        }
        
        internal static string DorreLin_Status_NoAlarm {
            get {
                return ResourceManager.GetString("DorreLin_Status_NoAlarm", resourceCulture);
            }
        }
        
        internal static string DorreLin_Status_OK {
            get {
                return ResourceManager.GetString("DorreLin_Status_OK", resourceCulture);
            }
        }
        
        internal static string DorreLin_Status_PreAlarm {
            get {
                return ResourceManager.GetString("DorreLin_Status_PreAlarm", resourceCulture);
            }
        }
        
        internal static string DorreLin_SystemStatus_Label_Disconnect {
            get {
                return ResourceManager.GetString("DorreLin_SystemStatus_Label_Disconnect", resourceCulture);
            }
        }
        
        internal static string DorreLin_SystemStatus_Label_Title {
            get {
                return ResourceManager.GetString("DorreLin_SystemStatus_Label_Title", resourceCulture);
            }
        }
        
        internal static string DorreLin_UserLevel_Benutzer {
            get {
                return ResourceManager.GetString("DorreLin_UserLevel_Benutzer", resourceCulture);
            }
        }
        
        internal static string DorreLin_UserLevel_Beobachter {
            get {
                return ResourceManager.GetString("DorreLin_UserLevel_Beobachter", resourceCulture);
            }
        }
        
        internal static string DorreLinClient_Button_ReConnect {
            get {
                return ResourceManager.GetString("DorreLinClient_Button_ReConnect", resourceCulture);
            }
        }
        
        internal static string DorreLinClient_Error_Connection {
            get {
                return ResourceManager.GetString("DorreLinClient_Error_Connection", resourceCulture);
            }
        }
        
        internal static string DorreLinClient_Error_Init {
            get {
                return ResourceManager.GetString("DorreLinClient_Error_Init", resourceCulture);
            }
        }

        internal static string DorreLinClient_Error_Title {
            get {
                return ResourceManager.GetString("DorreLinClient_Error_Title", resourceCulture);
            }
        }
    }
}
