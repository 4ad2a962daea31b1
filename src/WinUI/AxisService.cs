namespace Normetro.Frame.WinUI {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AxisServiceSoap11Binding", Namespace="http://ireport.com.abd")]
    public class AxisService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback findAccoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback findPassengers_areaOrChannelOperationCompleted;
        
        private System.Threading.SendOrPostCallback findPassengers_areaOrChannel_byShopNameOrCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback findShopsOperationCompleted;
        
        private System.Threading.SendOrPostCallback findPassengersOperationCompleted;
        
        private System.Threading.SendOrPostCallback findPassengers_faceOperationCompleted;
        
        private System.Threading.SendOrPostCallback login_infoOperationCompleted;
        
        private System.Threading.SendOrPostCallback findPassengers_minuteTrafficOperationCompleted;
        
        private System.Threading.SendOrPostCallback findCurAllPassengersByShopOrAreaOperationCompleted;
        
        private System.Threading.SendOrPostCallback findShopDeviceOperationCompleted;
        
        private System.Threading.SendOrPostCallback findShops_faceOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateMarkShop_areaOperationCompleted;
        
        private System.Threading.SendOrPostCallback findShopAreasOperationCompleted;
        
        private System.Threading.SendOrPostCallback findServiceUrlOperationCompleted;
        
        private System.Threading.SendOrPostCallback findPassengers_byShopNameOrCodeOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public AxisService() {
            this.Url = "http://203.0.113.10:8080/abdWebService/services/AxisService.AxisServiceHttpSoap11End" +
                "point/";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event findAccoutCompletedEventHandler findAccoutCompleted;
        
        public event findPassengers_areaOrChannelCompletedEventHandler findPassengers_areaOrChannelCompleted;
        
        public event findPassengers_areaOrChannel_byShopNameOrCodeCompletedEventHandler findPassengers_areaOrChannel_byShopNameOrCodeCompleted;
        
        public event findShopsCompletedEventHandler findShopsCompleted;
        
        public event findPassengersCompletedEventHandler findPassengersCompleted;
        
        public event findPassengers_faceCompletedEventHandler findPassengers_faceCompleted;
        
        public event login_infoCompletedEventHandler login_infoCompleted;
        
        public event findPassengers_minuteTrafficCompletedEventHandler findPassengers_minuteTrafficCompleted;
        
        public event findCurAllPassengersByShopOrAreaCompletedEventHandler findCurAllPassengersByShopOrAreaCompleted;
        
        public event findShopDeviceCompletedEventHandler findShopDeviceCompleted;
        
        public event findShops_faceCompletedEventHandler findShops_faceCompleted;
        
        public event updateMarkShop_areaCompletedEventHandler updateMarkShop_areaCompleted;
        
        public event findShopAreasCompletedEventHandler findShopAreasCompleted;
        
        public event findServiceUrlCompletedEventHandler findServiceUrlCompleted;
        
        public event findPassengers_byShopNameOrCodeCompletedEventHandler findPassengers_byShopNameOrCodeCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findAccout", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findAccout([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd) {
            object[] results = this.Invoke("findAccout", new object[] {
                        loginName,
                        loginPwd});
            return ((string)(results[0]));
        }
        
        public void findAccoutAsync(string loginName, string loginPwd) {
            this.findAccoutAsync(loginName, loginPwd, null);
        }
        
        public void findAccoutAsync(string loginName, string loginPwd, object userState) {
            if ((this.findAccoutOperationCompleted == null)) {
                this.findAccoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindAccoutOperationCompleted);
            }
            this.InvokeAsync("findAccout", new object[] {
                        loginName,
                        loginPwd}, this.findAccoutOperationCompleted, userState);
        }
        
        private void OnfindAccoutOperationCompleted(object arg) {
            if ((this.findAccoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findAccoutCompleted(this, new findAccoutCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findPassengers_areaOrChannel", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findPassengers_areaOrChannel([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string beginDate, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string endDate, int queryType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool queryTypeSpecified, int areaOrChannel, [System.Xml.Serialization.XmlIgnoreAttribute()] bool areaOrChannelSpecified) {
            object[] results = this.Invoke("findPassengers_areaOrChannel", new object[] {
                        loginName,
                        loginPwd,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified,
                        areaOrChannel,
                        areaOrChannelSpecified});
            return ((string)(results[0]));
        }
        
        public void findPassengers_areaOrChannelAsync(string loginName, string loginPwd, string beginDate, string endDate, int queryType, bool queryTypeSpecified, int areaOrChannel, bool areaOrChannelSpecified) {
            this.findPassengers_areaOrChannelAsync(loginName, loginPwd, beginDate, endDate, queryType, queryTypeSpecified, areaOrChannel, areaOrChannelSpecified, null);
        }
        
        public void findPassengers_areaOrChannelAsync(string loginName, string loginPwd, string beginDate, string endDate, int queryType, bool queryTypeSpecified, int areaOrChannel, bool areaOrChannelSpecified, object userState) {
            if ((this.findPassengers_areaOrChannelOperationCompleted == null)) {
                this.findPassengers_areaOrChannelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindPassengers_areaOrChannelOperationCompleted);
            }
            this.InvokeAsync("findPassengers_areaOrChannel", new object[] {
                        loginName,
                        loginPwd,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified,
                        areaOrChannel,
                        areaOrChannelSpecified}, this.findPassengers_areaOrChannelOperationCompleted, userState);
        }
        
        private void OnfindPassengers_areaOrChannelOperationCompleted(object arg) {
            if ((this.findPassengers_areaOrChannelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findPassengers_areaOrChannelCompleted(this, new findPassengers_areaOrChannelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findPassengers_areaOrChannel_byShopNameOrCode", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findPassengers_areaOrChannel_byShopNameOrCode([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string beginDate, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string endDate, int queryType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool queryTypeSpecified, int areaOrChannel, [System.Xml.Serialization.XmlIgnoreAttribute()] bool areaOrChannelSpecified) {
            object[] results = this.Invoke("findPassengers_areaOrChannel_byShopNameOrCode", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified,
                        areaOrChannel,
                        areaOrChannelSpecified});
            return ((string)(results[0]));
        }
        
        public void findPassengers_areaOrChannel_byShopNameOrCodeAsync(string loginName, string loginPwd, string shopName, string shopCode, string beginDate, string endDate, int queryType, bool queryTypeSpecified, int areaOrChannel, bool areaOrChannelSpecified) {
            this.findPassengers_areaOrChannel_byShopNameOrCodeAsync(loginName, loginPwd, shopName, shopCode, beginDate, endDate, queryType, queryTypeSpecified, areaOrChannel, areaOrChannelSpecified, null);
        }
        
        public void findPassengers_areaOrChannel_byShopNameOrCodeAsync(string loginName, string loginPwd, string shopName, string shopCode, string beginDate, string endDate, int queryType, bool queryTypeSpecified, int areaOrChannel, bool areaOrChannelSpecified, object userState) {
            if ((this.findPassengers_areaOrChannel_byShopNameOrCodeOperationCompleted == null)) {
                this.findPassengers_areaOrChannel_byShopNameOrCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindPassengers_areaOrChannel_byShopNameOrCodeOperationCompleted);
            }
            this.InvokeAsync("findPassengers_areaOrChannel_byShopNameOrCode", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified,
                        areaOrChannel,
                        areaOrChannelSpecified}, this.findPassengers_areaOrChannel_byShopNameOrCodeOperationCompleted, userState);
        }
        
        private void OnfindPassengers_areaOrChannel_byShopNameOrCodeOperationCompleted(object arg) {
            if ((this.findPassengers_areaOrChannel_byShopNameOrCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findPassengers_areaOrChannel_byShopNameOrCodeCompleted(this, new findPassengers_areaOrChannel_byShopNameOrCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findShops", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findShops([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode) {
            object[] results = this.Invoke("findShops", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode});
            return ((string)(results[0]));
        }
        
        public void findShopsAsync(string loginName, string loginPwd, string shopName, string shopCode) {
            this.findShopsAsync(loginName, loginPwd, shopName, shopCode, null);
        }
        
        public void findShopsAsync(string loginName, string loginPwd, string shopName, string shopCode, object userState) {
            if ((this.findShopsOperationCompleted == null)) {
                this.findShopsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindShopsOperationCompleted);
            }
            this.InvokeAsync("findShops", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode}, this.findShopsOperationCompleted, userState);
        }
        
        private void OnfindShopsOperationCompleted(object arg) {
            if ((this.findShopsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findShopsCompleted(this, new findShopsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findPassengers", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findPassengers([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string beginDate, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string endDate, int queryType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool queryTypeSpecified) {
            object[] results = this.Invoke("findPassengers", new object[] {
                        loginName,
                        loginPwd,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified});
            return ((string)(results[0]));
        }
        
        public void findPassengersAsync(string loginName, string loginPwd, string beginDate, string endDate, int queryType, bool queryTypeSpecified) {
            this.findPassengersAsync(loginName, loginPwd, beginDate, endDate, queryType, queryTypeSpecified, null);
        }
        
        public void findPassengersAsync(string loginName, string loginPwd, string beginDate, string endDate, int queryType, bool queryTypeSpecified, object userState) {
            if ((this.findPassengersOperationCompleted == null)) {
                this.findPassengersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindPassengersOperationCompleted);
            }
            this.InvokeAsync("findPassengers", new object[] {
                        loginName,
                        loginPwd,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified}, this.findPassengersOperationCompleted, userState);
        }
        
        private void OnfindPassengersOperationCompleted(object arg) {
            if ((this.findPassengersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findPassengersCompleted(this, new findPassengersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findPassengers_face", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findPassengers_face([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string beginDate, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string endDate, int queryType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool queryTypeSpecified, int ages, [System.Xml.Serialization.XmlIgnoreAttribute()] bool agesSpecified) {
            object[] results = this.Invoke("findPassengers_face", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified,
                        ages,
                        agesSpecified});
            return ((string)(results[0]));
        }
        
        public void findPassengers_faceAsync(string loginName, string loginPwd, string shopName, string shopCode, string beginDate, string endDate, int queryType, bool queryTypeSpecified, int ages, bool agesSpecified) {
            this.findPassengers_faceAsync(loginName, loginPwd, shopName, shopCode, beginDate, endDate, queryType, queryTypeSpecified, ages, agesSpecified, null);
        }
        
        public void findPassengers_faceAsync(string loginName, string loginPwd, string shopName, string shopCode, string beginDate, string endDate, int queryType, bool queryTypeSpecified, int ages, bool agesSpecified, object userState) {
            if ((this.findPassengers_faceOperationCompleted == null)) {
                this.findPassengers_faceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindPassengers_faceOperationCompleted);
            }
            this.InvokeAsync("findPassengers_face", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified,
                        ages,
                        agesSpecified}, this.findPassengers_faceOperationCompleted, userState);
        }
        
        private void OnfindPassengers_faceOperationCompleted(object arg) {
            if ((this.findPassengers_faceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findPassengers_faceCompleted(this, new findPassengers_faceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:login_info", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string login_info([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd) {
            object[] results = this.Invoke("login_info", new object[] {
                        loginName,
                        loginPwd});
            return ((string)(results[0]));
        }
        
        public void login_infoAsync(string loginName, string loginPwd) {
            this.login_infoAsync(loginName, loginPwd, null);
        }
        
        public void login_infoAsync(string loginName, string loginPwd, object userState) {
            if ((this.login_infoOperationCompleted == null)) {
                this.login_infoOperationCompleted = new System.Threading.SendOrPostCallback(this.Onlogin_infoOperationCompleted);
            }
            this.InvokeAsync("login_info", new object[] {
                        loginName,
                        loginPwd}, this.login_infoOperationCompleted, userState);
        }
        
        private void Onlogin_infoOperationCompleted(object arg) {
            if ((this.login_infoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.login_infoCompleted(this, new login_infoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findPassengers_minuteTraffic", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findPassengers_minuteTraffic([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string queryDate) {
            object[] results = this.Invoke("findPassengers_minuteTraffic", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        queryDate});
            return ((string)(results[0]));
        }
        
        public void findPassengers_minuteTrafficAsync(string loginName, string loginPwd, string shopName, string shopCode, string queryDate) {
            this.findPassengers_minuteTrafficAsync(loginName, loginPwd, shopName, shopCode, queryDate, null);
        }
        
        public void findPassengers_minuteTrafficAsync(string loginName, string loginPwd, string shopName, string shopCode, string queryDate, object userState) {
            if ((this.findPassengers_minuteTrafficOperationCompleted == null)) {
                this.findPassengers_minuteTrafficOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindPassengers_minuteTrafficOperationCompleted);
            }
            this.InvokeAsync("findPassengers_minuteTraffic", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        queryDate}, this.findPassengers_minuteTrafficOperationCompleted, userState);
        }
        
        private void OnfindPassengers_minuteTrafficOperationCompleted(object arg) {
            if ((this.findPassengers_minuteTrafficCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findPassengers_minuteTrafficCompleted(this, new findPassengers_minuteTrafficCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findCurAllPassengersByShopOrArea", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findCurAllPassengersByShopOrArea([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopAreas) {
            object[] results = this.Invoke("findCurAllPassengersByShopOrArea", new object[] {
                        loginName,
                        loginPwd,
                        shopAreas});
            return ((string)(results[0]));
        }
        
        public void findCurAllPassengersByShopOrAreaAsync(string loginName, string loginPwd, string shopAreas) {
            this.findCurAllPassengersByShopOrAreaAsync(loginName, loginPwd, shopAreas, null);
        }
        
        public void findCurAllPassengersByShopOrAreaAsync(string loginName, string loginPwd, string shopAreas, object userState) {
            if ((this.findCurAllPassengersByShopOrAreaOperationCompleted == null)) {
                this.findCurAllPassengersByShopOrAreaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindCurAllPassengersByShopOrAreaOperationCompleted);
            }
            this.InvokeAsync("findCurAllPassengersByShopOrArea", new object[] {
                        loginName,
                        loginPwd,
                        shopAreas}, this.findCurAllPassengersByShopOrAreaOperationCompleted, userState);
        }
        
        private void OnfindCurAllPassengersByShopOrAreaOperationCompleted(object arg) {
            if ((this.findCurAllPassengersByShopOrAreaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findCurAllPassengersByShopOrAreaCompleted(this, new findCurAllPassengersByShopOrAreaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findShopDevice", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findShopDevice([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode) {
            object[] results = this.Invoke("findShopDevice", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode});
            return ((string)(results[0]));
        }
        
        public void findShopDeviceAsync(string loginName, string loginPwd, string shopName, string shopCode) {
            this.findShopDeviceAsync(loginName, loginPwd, shopName, shopCode, null);
        }
        
        public void findShopDeviceAsync(string loginName, string loginPwd, string shopName, string shopCode, object userState) {
            if ((this.findShopDeviceOperationCompleted == null)) {
                this.findShopDeviceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindShopDeviceOperationCompleted);
            }
            this.InvokeAsync("findShopDevice", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode}, this.findShopDeviceOperationCompleted, userState);
        }
        
        private void OnfindShopDeviceOperationCompleted(object arg) {
            if ((this.findShopDeviceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findShopDeviceCompleted(this, new findShopDeviceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findShops_face", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findShops_face([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode) {
            object[] results = this.Invoke("findShops_face", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode});
            return ((string)(results[0]));
        }
        
        public void findShops_faceAsync(string loginName, string loginPwd, string shopName, string shopCode) {
            this.findShops_faceAsync(loginName, loginPwd, shopName, shopCode, null);
        }
        
        public void findShops_faceAsync(string loginName, string loginPwd, string shopName, string shopCode, object userState) {
            if ((this.findShops_faceOperationCompleted == null)) {
                this.findShops_faceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindShops_faceOperationCompleted);
            }
            this.InvokeAsync("findShops_face", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode}, this.findShops_faceOperationCompleted, userState);
        }
        
        private void OnfindShops_faceOperationCompleted(object arg) {
            if ((this.findShops_faceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findShops_faceCompleted(this, new findShops_faceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:updateMarkShop_area", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void updateMarkShop_area([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string markShop, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string markArea, out int @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("updateMarkShop_area", new object[] {
                        loginName,
                        loginPwd,
                        markShop,
                        markArea});
            @return = ((int)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public void updateMarkShop_areaAsync(string loginName, string loginPwd, string markShop, string markArea) {
            this.updateMarkShop_areaAsync(loginName, loginPwd, markShop, markArea, null);
        }
        
        public void updateMarkShop_areaAsync(string loginName, string loginPwd, string markShop, string markArea, object userState) {
            if ((this.updateMarkShop_areaOperationCompleted == null)) {
                this.updateMarkShop_areaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateMarkShop_areaOperationCompleted);
            }
            this.InvokeAsync("updateMarkShop_area", new object[] {
                        loginName,
                        loginPwd,
                        markShop,
                        markArea}, this.updateMarkShop_areaOperationCompleted, userState);
        }
        
        private void OnupdateMarkShop_areaOperationCompleted(object arg) {
            if ((this.updateMarkShop_areaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateMarkShop_areaCompleted(this, new updateMarkShop_areaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findShopAreas", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findShopAreas([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode, int areaOrChannel, [System.Xml.Serialization.XmlIgnoreAttribute()] bool areaOrChannelSpecified) {
            object[] results = this.Invoke("findShopAreas", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        areaOrChannel,
                        areaOrChannelSpecified});
            return ((string)(results[0]));
        }
        
        public void findShopAreasAsync(string loginName, string loginPwd, string shopName, string shopCode, int areaOrChannel, bool areaOrChannelSpecified) {
            this.findShopAreasAsync(loginName, loginPwd, shopName, shopCode, areaOrChannel, areaOrChannelSpecified, null);
        }
        
        public void findShopAreasAsync(string loginName, string loginPwd, string shopName, string shopCode, int areaOrChannel, bool areaOrChannelSpecified, object userState) {
            if ((this.findShopAreasOperationCompleted == null)) {
                this.findShopAreasOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindShopAreasOperationCompleted);
            }
            this.InvokeAsync("findShopAreas", new object[] {
                        loginName,
                        loginPwd,
                        shopName,
                        shopCode,
                        areaOrChannel,
                        areaOrChannelSpecified}, this.findShopAreasOperationCompleted, userState);
        }
        
        private void OnfindShopAreasOperationCompleted(object arg) {
            if ((this.findShopAreasCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findShopAreasCompleted(this, new findShopAreasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findServiceUrl", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findServiceUrl([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string serviceCode) {
            object[] results = this.Invoke("findServiceUrl", new object[] {
                        serviceCode});
            return ((string)(results[0]));
        }
        
        public void findServiceUrlAsync(string serviceCode) {
            this.findServiceUrlAsync(serviceCode, null);
        }
        
        public void findServiceUrlAsync(string serviceCode, object userState) {
            if ((this.findServiceUrlOperationCompleted == null)) {
                this.findServiceUrlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindServiceUrlOperationCompleted);
            }
            this.InvokeAsync("findServiceUrl", new object[] {
                        serviceCode}, this.findServiceUrlOperationCompleted, userState);
        }
        
        private void OnfindServiceUrlOperationCompleted(object arg) {
            if ((this.findServiceUrlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findServiceUrlCompleted(this, new findServiceUrlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:findPassengers_byShopNameOrCode", RequestNamespace="http://ireport.com.abd", ResponseNamespace="http://ireport.com.abd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string findPassengers_byShopNameOrCode([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string loginPwd, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopCode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string shopName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string beginDate, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string endDate, int queryType, [System.Xml.Serialization.XmlIgnoreAttribute()] bool queryTypeSpecified) {
            object[] results = this.Invoke("findPassengers_byShopNameOrCode", new object[] {
                        loginName,
                        loginPwd,
                        shopCode,
                        shopName,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified});
            return ((string)(results[0]));
        }
        
        public void findPassengers_byShopNameOrCodeAsync(string loginName, string loginPwd, string shopCode, string shopName, string beginDate, string endDate, int queryType, bool queryTypeSpecified) {
            this.findPassengers_byShopNameOrCodeAsync(loginName, loginPwd, shopCode, shopName, beginDate, endDate, queryType, queryTypeSpecified, null);
        }
        
        public void findPassengers_byShopNameOrCodeAsync(string loginName, string loginPwd, string shopCode, string shopName, string beginDate, string endDate, int queryType, bool queryTypeSpecified, object userState) {
            if ((this.findPassengers_byShopNameOrCodeOperationCompleted == null)) {
                this.findPassengers_byShopNameOrCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfindPassengers_byShopNameOrCodeOperationCompleted);
            }
            this.InvokeAsync("findPassengers_byShopNameOrCode", new object[] {
                        loginName,
                        loginPwd,
                        shopCode,
                        shopName,
                        beginDate,
                        endDate,
                        queryType,
                        queryTypeSpecified}, this.findPassengers_byShopNameOrCodeOperationCompleted, userState);
        }
        
        private void OnfindPassengers_byShopNameOrCodeOperationCompleted(object arg) {
            if ((this.findPassengers_byShopNameOrCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.findPassengers_byShopNameOrCodeCompleted(this, new findPassengers_byShopNameOrCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
