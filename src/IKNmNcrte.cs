/*
 * Declares the COM-visible contract for reaching the application server, with a fixed interface
 * GUID. It covers setting the server's host and port, logging in, and passing object arrays to the
 * generic, SQL, date and program-path calls.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmNcrteBD
{

    [ComVisible(true)]
    [Guid("5F80D2D7-84B3-43C8-AED7-6CDFE948C8BC")]
    public interface IKNmNcrte
    {
        /// <summary>
        /// Sets the server address that every later call on the same object goes through.
        /// </summary>
        void Set_Appserver(String host, String port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

}
