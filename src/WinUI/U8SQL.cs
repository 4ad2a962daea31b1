/*
 * Holds XML message templates for the U8 interface as string constants, filled with string.Format
 * before they are sent. The document templates use two levels of placeholders. Single braces such
 * as {0} are filled by a first Format call. Doubled braces such as {{0}}, {{1}} and {{2}} come out
 * of that call as {0}, {1} and {2}, for the sender, the maker or operator, and the body, and are
 * filled by a second Format call. The entry templates and the api-service templates have only
 * single-brace slots, so each takes a single Format call.
 */
using System;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// Has only public const strings and no state, so any caller can use them directly. For a
    /// two-pass template, the first Format call needs at least one argument past its highest
    /// single-brace index, or it throws FormatException. BUSADJ needs 11 arguments, DEFSTYLE 13,
    /// BUSSALEDT 17 and BUSBUYERADD 10. Extra arguments are ignored. Some indices feed several
    /// elements: in DEFSTYLE, {6} fills assist_measure and each unit-code element, and in
    /// BUSSALEDT, {9} to {12} fill both the plain and the nat amounts. For example, BUSADJ's maker
    /// element holds {1} after the first call, and a second call with (s, m, b) puts m there. Any
    /// brace in a first-pass argument makes the second call throw.
    /// </summary>
    public class U8SQL
    {
        /// <summary>
        /// 销售出库
        /// </summary>
        public const string BUSADJ = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""storeout"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<storeout>
    <header>
        <id>{0}</id>
        <receiveflag>{1}</receiveflag>
        <vouchtype>{2}</vouchtype>
        <businesstype>{3}</businesstype>
        <source>{4}</source>
        <receivecode>{10}</receivecode>
        <warehousecode>{5}</warehousecode>
        <date>{6}</date>
        <code>{7}</code>
        <departmentcode>{8}</departmentcode>
        <bomfirst>0</bomfirst>
        <bpufirst>0</bpufirst>
        <memory>{9}</memory>
        <maker>{{1}}</maker>
    </header>
    <body>{{2}}</body>
</storeout>
</ufinterface>";
        /// <summary>
        /// 销售出库明细
        /// </summary>
        public const string BUSADJDT = @"
<entry>
    <id>{0}</id>
    <inventorycode>{1}</inventorycode>
    <quantity>{2}</quantity>
    <price>{3}</price>
    <cost>{4}</cost>
<assitantunit>{5}</assitantunit>
<irate>{6}</irate>
<number>{7}</number>
    <iexpiratdatecalcu>0</iexpiratdatecalcu>
</entry>";
        /// <summary>
        /// 采购入库
        /// </summary>
        public const string BUSIN = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""storein"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<storein>
    <header>
        <id>{0}</id>
        <receiveflag>{1}</receiveflag>
        <vouchtype>{2}</vouchtype>
        <businesstype>{3}</businesstype>
        <source>{4}</source>
        <warehousecode>{5}</warehousecode>
        <date>{6}</date>
        <code>{7}</code>
        <departmentcode>{8}</departmentcode>
        <bomfirst>0</bomfirst>
        <bpufirst>0</bpufirst>
        <memory>{9}</memory>
        <maker>{{1}}</maker>
    </header>
    <body>{{2}}</body>
</storein>
</ufinterface>";
        /// <summary>
        /// 采购入库明细
        /// </summary>
        public const string BUSINDT = @"
<entry>
    <id>{0}</id>
    <inventorycode>{1}</inventorycode>
    <quantity>{2}</quantity>
    <price>{3}</price>
    <cost>{4}</cost>
    <iexpiratdatecalcu>0</iexpiratdatecalcu>
</entry>";
        /// <summary> 
        /// 物料 
        /// </summary>
        public const string DEFSTYLE = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""inventory"" proc=""add"" codeexchanged=""n"" exportneedexch=""n"">
<inventory>
<header>
    <code>{0}</code>
    <name>{1}</name>
    <sort_code>{2}</sort_code>
    <specs>{3}</specs>
    <unitgroup_code>{4}</unitgroup_code>
    <main_measure>{5}</main_measure>
    <assist_measure>{6}</assist_measure>
<puunit_code>{6}</puunit_code>
<saunit_code>{6}</saunit_code>
<stunit_code>{6}</stunit_code>
<caunit_code>{6}</caunit_code>
<cProductUnit>{6}</cProductUnit>
<cshopunit>{6}</cshopunit>
<InvAddCode>{7}</InvAddCode>
<cInvMnemCode>{8}</cInvMnemCode>
<main_supplier>{9}</main_supplier>    
<start_date>{10}</start_date>
<tax_rate>{11}</tax_rate>
<iimptaxrate>{12}</iimptaxrate>
    <sale_flag>1</sale_flag>
    <purchase_flag>1</purchase_flag>
    <selfmake_flag>1</selfmake_flag>
    <prod_consu_flag>0</prod_consu_flag>
    <in_making_flag>0</in_making_flag>
    <tax_serv_flag>0</tax_serv_flag>
    <suit_flag>0</suit_flag>
    <advance_period>0</advance_period>
    <qlty_guarantee_flag>0</qlty_guarantee_flag>
    <batch_flag>0</batch_flag>
    <entrust_flag>0</entrust_flag>
    <backlog_flag>0</backlog_flag>
    <discount_flag>0</discount_flag>
    <CreatePerson>{{1}}</CreatePerson>
    <ModifyPerson>{{1}}</ModifyPerson>
    <btrack>0</btrack>
    <bserial>0</bserial>
    <bbarcode>0</bbarcode>
    <unitgroup_type>0</unitgroup_type>
    <unitgroup_name>01</unitgroup_name>
    <ccomunitname>件</ccomunitname>
    <solitude>0</solitude>
    <specialties>0</specialties>
    <PropertyCheck>0</PropertyCheck>
    <bPlanInv>0</bPlanInv>
    <bProxyForeign>0</bProxyForeign>
    <bFeatureMatch>0</bFeatureMatch>
    <bATOModel>0</bATOModel>
    <bCheckItem>0</bCheckItem>
    <bPTOModel>0</bPTOModel>
    <bequipment>0</bequipment>
    <cPlanMethod>R</cPlanMethod>
    <bMPS>0</bMPS>
    <bROP>0</bROP>
    <bRePlan>0</bRePlan>
    <cSRPolicy>PE</cSRPolicy>
    <bBillUnite>0</bBillUnite>
    <bCutMantissa>0</bCutMantissa>
    <bInTotalCost>1</bInTotalCost>
    <iSupplyType>0</iSupplyType>
    <bOutInvDT>0</bOutInvDT>
    <bPeriodDT>0</bPeriodDT>
    <bBackInvDT>0</bBackInvDT>
    <bDTWarnInv>0</bDTWarnInv>
    <cshopunit>01</cshopunit>
    <bimportmedicine>0</bimportmedicine>
    <bfirstbusimedicine>0</bfirstbusimedicine>
    <bforeexpland>0</bforeexpland>
    <fconvertrate>1</fconvertrate>
    <binvmodel>0</binvmodel>
    
    <bexpsale>0</bexpsale>
    <bbommain>0</bbommain>
    <bbomsub>1</bbomsub>
    <bproductbill>0</bproductbill>
    <icheckatp>0</icheckatp>
    <bpiece>0</bpiece>
    <bsrvitem>0</bsrvitem>
    <bsrvfittings>0</bsrvfittings>
    <bspecialorder>0</bspecialorder>
    <btracksalebill>0</btracksalebill>
    <isurenesstype>1</isurenesstype>
    <binbyprocheck>1</binbyprocheck>
    <irequiretrackstyle>0</irequiretrackstyle>
    <ibomexpandunittype>1</ibomexpandunittype>
    <iexpiratdatecalcu>0</iexpiratdatecalcu>
    <finvciqexch>1</finvciqexch>
    <iwarrantyunit>0</iwarrantyunit>
    <bmaintenance>0</bmaintenance>
    <imaintenancecycleunit>0</imaintenancecycleunit>
    <binvkeypart>1</binvkeypart>
    <iacceptearlydays>999</iacceptearlydays>
    <bpuquota>0</bpuquota>
    <binvrohs>0</binvrohs>
    <bprjmat>0</bprjmat>
    <binvasset>0</binvasset>
    <bsrvproduct>0</bsrvproduct>
    <iacceptdelaydays>0</iacceptdelaydays>
    <idrawtype>0</idrawtype>
    <bSCkeyProjections>0</bSCkeyProjections>
    <iSupplyPeriodType>1</iSupplyPeriodType>
    <iAvailabilityDate>1</iAvailabilityDate>
    <bimport>0</bimport>
    <bsuitretail>0</bsuitretail>
    <bcoupon>0</bcoupon>
    <bstorecard>0</bstorecard>
    <bprocessproduct>0</bprocessproduct>
    <bprocessmaterial>0</bprocessmaterial>
    <froundfactor>0</froundfactor>
    <bchecksubitemcost>1</bchecksubitemcost>
    <bconsiderfreestock>1</bconsiderfreestock>
    <breceiptbydt>0</breceiptbydt>
    <bkccutmantissa>0</bkccutmantissa>
    <iPlanDefault>3</iPlanDefault>
    <iAllocatePrintDgt>4</iAllocatePrintDgt>
    <bCheckBatch>0</bCheckBatch>
    <bMngOldpart>0</bMngOldpart>
</header>
<body>
    <entry></entry>
</body>
</inventory>
</ufinterface>";
        /// <summary>
        /// 部门
        /// </summary>
        public const string DEFDEPT = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""department"" proc=""add"" codeexchanged=""n"" exportneedexch=""n"">
<department>
    <code>{0}</code>
    <name>{1}</name>
    <cdeptype>{2}</cdeptype>
    <ddepbegindate>{3}</ddepbegindate>    
</department>
</ufinterface>";
        /// <summary>
        /// 客户 
        /// </summary>
        public const string DEFSTORE = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""customer"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<customer>
    <code>{0}</code>
    <name>{1}</name>
    <abbrname>{1}</abbrname>
    <sort_code>{2}</sort_code>
    <seed_date>{3}</seed_date>
    <discount_rate>0</discount_rate>
    <credit_amount>0</credit_amount>
    <credit_deadline>0</credit_deadline>
    <head_corp_code>{0}</head_corp_code>
    <tr_frequency>0</tr_frequency>
    <pricegrade>-1</pricegrade>
    <CreatePerson>{{1}}</CreatePerson>
    <ModifyPerson>{{1}}</ModifyPerson>
    <auth_class>{0}</auth_class>
    <InvoiceCompany>{0}</InvoiceCompany>
    <Credit>0</Credit>
    <CreditByHead>0</CreditByHead>
    <CreditDate>0</CreditDate>
    <LicenceDate>0</LicenceDate>
    <BusinessDate>0</BusinessDate>
    <Proxy>0</Proxy>
    <bLimitSale>0</bLimitSale>
    <bHomeBranch>0</bHomeBranch>
    <bCusState>0</bCusState>
    <ccusexch_name>人民币</ccusexch_name>
    <bshop>0</bshop>
    <bOnGPinStore>0</bOnGPinStore>
    <bcusdomestic>1</bcusdomestic>
    <bcusoverseas>0</bcusoverseas>
    <bserviceattribute>0</bserviceattribute>
    <ccuscreditcompany>{0}</ccuscreditcompany>
    <ccusmngtypecode>{4}</ccusmngtypecode>
    <brequestsign>0</brequestsign>
    <sa_invoicecustomersall>
        <sa_invoicecustomers>
            <ccuscode>{0}</ccuscode>
            <cinvoicecompany>{0}</cinvoicecompany>
            <autoid>1</autoid>
            <bdefault>True</bdefault>
        </sa_invoicecustomers>
    </sa_invoicecustomersall>
</customer>
</ufinterface>";

        /// <summary>
        /// 普通销售 
        /// </summary>
        public const string BUSSALE = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""consignment"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<consignment>
    <header>
        <id>{0}</id>
        <code>{1}</code>
        <vouchertype>05</vouchertype>
        <saletype>{2}</saletype>
        <date>{3}</date>
        <deptcode>{4}</deptcode>
        <custcode>{5}</custcode>
        <currency_name>人民币</currency_name>
        <currency_rate>1</currency_rate>
        
        <beginflag>0</beginflag>
        <returnflag>{6}</returnflag>
        <remark>{7}</remark>
        <operation_type>{8}</operation_type>
        <taxrate>{9}</taxrate>
        <maker>{{1}}</maker>
        <sale_cons_flag>1</sale_cons_flag>

        <cverifier>{{1}}</cverifier>
        <bcredit>否</bcredit>
    </header>
    <body>{{2}}</body>
</consignment>
</ufinterface>";
        /// <summary>
        /// 销售明细 
        /// </summary>
        public const string BUSSALEDT = @"
<entry>
    <headid>{0}</headid>
    <warehouse_code>{1}</warehouse_code>
    <inventory_code>{2}</inventory_code>
    <quantity>{3}</quantity>
    <quotedprice>{4}</quotedprice>
    <retail_money>{4}</retail_money>    
    <taxprice>{5}</taxprice>
    <discount>{6}</discount>
    <discount1>{7}</discount1>
    <retail_price>{8}</retail_price>
    <sum>{9}</sum>
    <tax>{10}</tax>    
    <money>{11}</money>
    <price>{12}</price>
    <natsum>{9}</natsum>
    <nattax>{10}</nattax>    
    <natmoney>{11}</natmoney>
    <natprice>{12}</natprice>
    <unit_code>{13}</unit_code>
<unitrate>{14}</unitrate>
<num>{15}</num>
<taxrate>{16}</taxrate>
    <backflag>正常</backflag>
    <bqaneedcheck>否</bqaneedcheck>
    <bqaurgency>否</bqaurgency>
    <ExpiratDateCalcu>0</ExpiratDateCalcu>
    <bsaleprice>1</bsaleprice>
    <bgift>0</bgift>
    <fcusminprice>0</fcusminprice>
    <retailrealamount>0</retailrealamount>
    <retailsettleamount>0</retailsettleamount>
</entry>";


        /// <summary>
        /// 收款单
        /// </summary>
        public const string BUSBUYERADD = @"<ufinterface sender=""{{0}}"" receiver=""u8"" roottag=""accept"" proc=""add"" codeexchanged=""y"" exportneedexch=""y"">
<accept>
    <header>        
        <vouchtype>{8}</vouchtype>
        <vouchcode>{0}</vouchcode>
        <vouchdate>{1}</vouchdate>
        <period>{2}</period>
        <customercode>{3}</customercode>
        <departmentcode>{4}</departmentcode>
        <balancecode>{7}</balancecode>
        <digest>{5}</digest>
        <foreigncurrency>人民币</foreigncurrency>
        <currencyrate>1</currencyrate>
        <amount>{6}</amount>
        <originalamount>{6}</originalamount>
        <operator>{{1}}</operator>
        <flag>AR</flag>
        <iamount_s>0</iamount_s>
        <startflag>0</startflag>
    </header>
    <body>
        <entry>
        <type>{9}</type>
        <customercode>{3}</customercode>
        <originalamount>{6}</originalamount>
        <amount>{6}</amount>
        <departmentcode>{4}</departmentcode>
        <iamt_s>0</iamt_s>
        <iramt_s>0</iramt_s>
        </entry>
    </body>
</accept>
</ufinterface>";




        /// <summary>
        /// 产生收款单
        /// </summary>
        public const string LOADBUYERADD = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""load"">
<u8apiservice>
    <apiurl value=""U8API/ARClose/GetVouchData""/>
    <context><param name=""VouchType"" value=""收款单"" datatype=""String""/></context>
    <apiParams>
        <param name=""linkid"" value=""{1}"" datatype=""string""/>
        <param name=""ohead"" value="""" datatype=""ixmldomdocument2""/>
        <param name=""obody"" value="""" datatype=""ixmldomdocument2""/>
        <param name=""xmlmsg"" value="""" datatype=""string""/>
    </apiParams>
    <returnParams>
        <param name=""ohead""/>
        <param name=""xmlmsg""/>
    </returnParams>
</u8apiservice>
</ufinterface>";

        /// <summary>
        /// 审核产生的收款单
        /// </summary>
        public const string VERIFYBUYERADD = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""verify"">
<u8apiservice>
    <apiurl value=""U8API/ARClose/Sign""/>
    <context>
        <param name=""VouchType"" value=""收款单"" datatype=""string""/>
    </context>
    <apiParams>
        <param name=""ohead"" value=""{1}"" datatype=""ixmldomdocument2"" template=""oughtpayhead.xml""/>
        <param name=""xmlmsg"" value="""" datatype=""string""/>
    </apiParams>
    <returnParams>
        <param name=""xmlmsg""/>
    </returnParams>
</u8apiservice>
</ufinterface>";

        /// <summary>
        /// 加载销售订单审核
        /// </summary>
        public const string LOADSALE = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""load"">
<u8apiservice>
    <apiurl value=""U8API/Consignment/Load""/>
    <context><param name=""VoucherType"" value=""9"" datatype=""int""/></context>
    <apiParams>  
        <param name=""VouchID"" value=""{1}"" datatype=""string""/>
        <param name=""blnAuth"" value=""true"" datatype=""bool""/>
    </apiParams>
    <returnParams>
        <param name=""domhead""/>
    </returnParams>
</u8apiservice>
</ufinterface>";

        /// <summary>
        /// 审核销售订单
        /// </summary>
        public const string VERIFYSALE = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" roottag=""u8api"" receiver=""u8"" proc=""verify"">
<u8apiservice>
    <apiurl value=""U8API/Consignment/Audit""/>
    <context><param name=""VoucherType"" value=""9"" datatype=""int""/></context>
    <apiParams>            
        <param name=""domHead"" value=""{1}"" datatype=""ixmldomdocument2""/>
        <param name=""bVerify"" value=""true"" datatype=""bool""/>
    </apiParams>
    <returnParams>
        <param name=""domHead"" datatype=""ixmldomdocument2""/>
    </returnParams>
</u8apiservice>
</ufinterface>";

        /// <summary>
        /// Like the other api-service templates, it takes one Format call: {0} is the sender
        /// attribute and {1} goes into the double-quoted VouchId value. So a value containing a
        /// double quote or an ampersand must already be escaped for an XML attribute. Because it is
        /// a verbatim literal, each doubled quote becomes a single quote in the output, and
        /// value="""" turns into an empty attribute value. Its only return parameter is errMsg.
        /// Unlike LOADSALE and VERIFYSALE, it has no context element, and it passes the voucher
        /// type as the sVouchType parameter.
        /// </summary>
        public const string VERIFYADJ = @"<?xml version=""1.0""?>
<ufinterface thirdparty=""openapi"" sender=""{0}"" receiver=""u8"" roottag=""u8api"" proc=""verify"">
	<u8apiservice>
		<apiurl value=""U8API/otherout/Audit""/>
		<apiParams>
			<param name=""sVouchType"" value=""09"" datatype=""String""/>
			<param name=""VouchId"" value=""{1}"" datatype=""String""/>
			<param name=""cnnFrom"" datatype=""ADODB.Connection""/>
			<param name=""TimeStamp"" value="""" datatype=""String""/>
			<param name=""domMsg"" datatype=""IXMLDOMDocument2""/>
			<param name=""bCheck"" value=""false"" datatype=""bool""/>
			<param name=""bBeforCheckStock"" value=""false"" datatype=""bool""/>
			<param name=""bList"" value=""false"" datatype=""bool""/>
			<param name=""MakeWheres"" value="""" datatype=""ADODB.Connection""/>
			<param name=""sWebXml"" value="""" datatype=""String""/>
			<param name=""oGenVouchIds"" value="""" datatype=""ADODB.Connection""/>
		</apiParams>
		<returnParams>
			<param name=""errMsg""/>
		</returnParams>
	</u8apiservice>
</ufinterface>";
    }

}
