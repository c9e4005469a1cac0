// Stand-in de la interfaz COM IAppServer de MIDAS (DataSnap) de Delphi, cuyo ensamblado de interop
// entrega el host Delphi: solo los siete métodos AS_ que KSoSalud implementa.
using System;

namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount,
            ref Object OwnerData);
        Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options,
            String CommandText, ref object Params, ref Object OwnerData);
        Object AS_DataRequest(String ProviderName, Object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(String ProviderName, ref Object OwnerData);
        Object AS_RowRequest(String ProviderName, Object Row, System.Int32 RequestType, ref Object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref Object OwnerData);
    }
}
