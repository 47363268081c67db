/*
 * Declares the COM-visible interface, under a fixed GUID, for the login, SQL and other non-AS_
 * operations that AppServerProxy forwards. Array arguments are typed as object so COM variants can
 * carry them, and the proxy casts them to object[] before calling the service.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [GuidAttribute("AEA83661-0B87-4174-8C26-4C10234D13F4"), ComVisible(true)]
    public interface IAppServerProxy
    {
        void Set_Appserver(string host, string port);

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
