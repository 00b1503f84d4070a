namespace FenleLio.ACHTransaction
{
    /// <remarks>The columns of a TransactionSummary, used to filter and sort a transaction search.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public enum TransactionColumn
    {
        TsCreated,
        MerchantID,
        Status,
        Last4,
        BillToFirstName,
        BillToLastName,
        BillToCompanyName,
        DebitCredit,
        Amount,
        ConvenienceFeePrincipal,
        ConsumerOrderID,
        ConsumerID,
        EnteredBy,
        CardType,
        TransactionID,
        ResponseCode,
        AuthCode,
        ServiceFeePrincipal,
        TotalAmount,
        WalletID,
        MerchantClientID,
        TransactionType,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public enum CompareOperators
    {
        Equals,
        NotEquals,
        GreaterThan,
        LessThan,
        Contains,
        StartsWith,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public enum SearchOperator
    {
        AND,
        OR,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public enum SortDirection
    {
        ASC,
        DESC,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public enum EntryType
    {
        Debit,
        Credit,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://ws.paymentsgateway.net/v1")]
    public enum TransactionType
    {
        Sale,
        AuthOnly,
        Capture,
        Credit,
        Void,
    }
}
