namespace LansaLor.SWSCore
{
    /// <summary>
    /// Names of the appSettings keys and virtual paths the portal shares between pages.
    /// </summary>
    public static class WebConstants
    {
        public const string StructureMapProfileKey = "StructureMapProfile";
        public const string ShowInactiveCustomerAccountsKey = "ShowInactiveCustomerAccounts";
        public const string VirtualPathToMasterAccountByCustomer = "~/invoices/MasterAccountByCustomer.ascx";
    }
}
