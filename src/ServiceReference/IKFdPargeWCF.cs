namespace KFdPargeBD.ServiceReference
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;


    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKFdPargeWCF", SessionMode = SessionMode.Required)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IKFdPargeWCF
    {

        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKFdPargeWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_GetRecords", ReplyAction = "http://kactus/IKFdPargeWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_DataRequest", ReplyAction = "http://kactus/IKFdPargeWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKFdPargeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_GetParams", ReplyAction = "http://kactus/IKFdPargeWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_RowRequest", ReplyAction = "http://kactus/IKFdPargeWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AS_Execute", ReplyAction = "http://kactus/IKFdPargeWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/ProgramLogin", ReplyAction = "http://kactus/IKFdPargeWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/Generic", ReplyAction = "http://kactus/IKFdPargeWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKFdPargeWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKFdPargeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKFdPargeWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/GenerarRMT", ReplyAction = "http://kactus/IKFdPargeWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKFdPargeWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [OperationContractAttribute(Action = "http://kactus/IKFdPargeWCF/EjecutarSQL", ReplyAction = "http://kactus/IKFdPargeWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
