namespace KNmNcrteBD.ServiceReference {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmNcrteWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmNcrteWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmNcrteWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmNcrteWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmNcrteWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmNcrteWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_GetParams", ReplyAction="http://kactus/IKNmNcrteWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmNcrteWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AS_Execute", ReplyAction="http://kactus/IKNmNcrteWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/ProgramLogin", ReplyAction="http://kactus/IKNmNcrteWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/Generic", ReplyAction="http://kactus/IKNmNcrteWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmNcrteWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmNcrteWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmNcrteWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/GenerarRMT", ReplyAction="http://kactus/IKNmNcrteWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmNcrteWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmNcrteWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmNcrteWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
