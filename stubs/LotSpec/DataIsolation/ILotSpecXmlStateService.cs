// Stand-in for LotSpec.DataIsolation.Interfaces.ILotSpecXmlStateService (implemented by the add-in).
using LotSpec.DataIsolation.Models;

namespace LotSpec.DataIsolation.Interfaces
{
    public interface ILotSpecXmlStateService
    {
        void RestoreLotSpecXmlState(LotSpecXmlState state);

        void InitializeLotSpecXmlDataAccess(string filePath);

        void InitializeUserXmlDataAccess(string filePath);

        LotSpecXmlState SaveLotSpecXmlState();

        void InitializeSolveHistoryXmlDataAccess(string filePath);
    }
}
