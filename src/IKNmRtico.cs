/*
 * Declares the COM-visible operations, beyond Midas IAppServer, that a COM client can call on
 * KNmRtico through a fixed interface GUID. Set_Appserver has to be called before the others,
 * because the implementing class builds its service channel there.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRticoBD
{
    [Guid("22980F9F-DA42-4222-BC6F-B871EBC1F239"), ComVisible(true)]
    public interface IKNmRtico
    {

        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                      string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
