/*
 * Drives KNmBases end to end against the server that ServerFixture starts once for the whole
 * class. Each test opens its own KNmBases through Open or Connect, and the class's Dispose closes
 * all of them after the test. Connect logs in as ana, and several expectations rely on that
 * because the server echoes the session's user in its answers. The server keeps records in one
 * dictionary for all sessions for as long as its process lives. For that reason each test that
 * writes uses its own provider name, and a restart drops everything. Server faults are expected
 * back as COMException carrying the fault's text, while an argument of the wrong shape fails as
 * InvalidCastException.
 */
namespace KNmBasesBD.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Xunit;

    /// <summary>
    /// Each test goes through KNmBases as the desktop client does: Set_Appserver, ProgramLogin,
    /// then the call, against the stand-in application server.
    /// </summary>
    public class KNmBasesTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Start of the message that calls without a reconnect throw once the connection is lost.
        /// </summary>
        private const string NoConnection = "Ha ocurrido una falla de conectividad";
        private readonly ServerFixture server;
        // Closed after each test: the stand-in serves a limited number of sessions at once.
        private readonly List<KNmBases> opened = new List<KNmBases>();

        public KNmBasesTests(ServerFixture server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            opened.ForEach(bases => bases.Dispose());
        }

        /// <summary>
        /// The instance is listed before Set_Appserver, so it is disposed after the test even when
        /// a later step fails.
        /// </summary>
        private KNmBases Open(string hostPort)
        {
            KNmBases bases = new KNmBases();
            opened.Add(bases);
            bases.Set_Appserver(hostPort, "KNmBasesWCF");
            return bases;
        }

        private KNmBases Connect()
        {
            KNmBases bases = Open("127.0.0.1:" + server.Port);
            object dataOut;
            string error;
            // Logging in as ana here is what later checks match against, such as prov ana or ana
            // inside dataOut.
            Assert.Equal(0, bases.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return bases;
        }

        [Fact]
        public void ProgramLogin_AcceptsUserAndRefusesEmptyPassword()
        {
            KNmBases bases = Open("127.0.0.1:" + server.Port);
            object dataOut;
            string error;
            Assert.Equal(0, bases.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            // A second login on the same session with an empty password is refused, and the
            // server's reason arrives in error.
            Assert.NotEqual(0, bases.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave vacíos.", error);
        }

        [Fact]
        public void ProgramLogin_FailsWithTheErrorTextWhenTheConnectionFails_AndSoDoesTheReconnect()
        {
            // The test expects nothing to answer on this port, so the connection fails.
            KNmBases bases = Open("127.0.0.1:1");
            object dataOut, ownerData = "";
            string error;
            int errorCount;
            Assert.NotEqual(0, bases.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            // On a failed connection dataOut is the int 0, not an array.
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
            // The later call tries to connect again, fails again and throws COMException; nothing
            // is kept under leer, so the next test still starts empty.
            Assert.Throws<COMException>(() => bases.AS_ApplyUpdates("leer", "Ana", 0, out errorCount, ref ownerData));
        }

        [Fact]
        public void ServiceFault_ReachesTheCallerAsComExceptionWithItsText()
        {
            KNmBases bases = Open("127.0.0.1:" + server.Port);
            // No login was made, so the server's login check faults, and its text must arrive
            // unchanged as the exception message.
            COMException ex = Assert.Throws<COMException>(() => bases.BuscarFechaServidor());
            Assert.Equal("La sesión no ha hecho ProgramLogin.", ex.Message);
        }

        [Fact]
        public void AS_ApplyUpdates_ThenAS_GetRecords_ReadsTheRecordsBack()
        {
            KNmBases bases = Connect();
            int errorCount, recsOut;
            object ownerData = "", prms = "";
            // The server returns null, which the caller receives as DBNull.Value.
            Assert.Equal(DBNull.Value, bases.AS_ApplyUpdates("leer", "Ana", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            bases.AS_ApplyUpdates("leer", "Luis", 0, out errorCount, ref ownerData);

            // A count of -1 returns both records joined by a newline, and a count of 1 returns
            // only the first one.
            Assert.Equal("Ana\nLuis", bases.AS_GetRecords("leer", -1, out recsOut, 0, "", ref prms, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("Ana", bases.AS_GetRecords("leer", 1, out recsOut, 0, "", ref prms, ref ownerData));
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void AS_GetRecords_AcceptsNullCommandTextDBNullAndSingleParams_AndGivesParamsBackEmpty()
        {
            KNmBases bases = Connect();
            int recsOut;
            object ownerData = "";
            // Params is tried as DBNull, as a single value and as an array, with a null command
            // text each time. The server faults on a null command text, so these calls can pass
            // only if the client sends something else in its place.
            foreach (object given in new object[] { DBNull.Value, 5, new object[] { "a", 1 } })
            {
                object prms = given;
                // Nothing is ever written to vacio, so every call returns an empty string and zero
                // records.
                Assert.Equal("", bases.AS_GetRecords("vacio", -1, out recsOut, 0, null, ref prms, ref ownerData));
                Assert.Equal(0, recsOut);
                Assert.Equal("", prms);
            }
        }

        [Fact]
        public void AS_DataRequest_SendsTheData_DBNullAsEmptyAndNonArrayEscapes()
        {
            KNmBases bases = Connect();
            // The server joins the array with commas. DBNull gives prov: followed by nothing,
            // which matches one empty element, since joining a single empty string gives nothing.
            Assert.Equal("prov: a,b", bases.AS_DataRequest("prov", new object[] { "a", "b" }));
            Assert.Equal("prov: ", bases.AS_DataRequest("prov", DBNull.Value));
            // A plain string is not turned into an array, and the cast fails in the caller rather
            // than as a fault.
            Assert.Throws<InvalidCastException>(() => bases.AS_DataRequest("prov", "a"));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheProvidersKept()
        {
            KNmBases bases = Connect();
            int errorCount;
            object ownerData = "";
            bases.AS_ApplyUpdates("nombres", "x", 0, out errorCount, ref ownerData);
            // Other tests add providers to the same dictionary, so the check only requires that
            // the list contains nombres.
            Assert.Contains("nombres", ((string)bases.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_AnswersForTheProviderAndUser()
        {
            KNmBases bases = Connect();
            object ownerData = "";
            Assert.Equal("prov ana", bases.AS_GetParams("prov", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_SendsTheRowAndRequestType()
        {
            KNmBases bases = Connect();
            object ownerData = "";
            Assert.Equal("prov: 7 2", bases.AS_RowRequest("prov", 7, 2, ref ownerData));
        }

        [Fact]
        public void AS_Execute_GivesBackTheParams()
        {
            KNmBases bases = Connect();
            object prms = "p", ownerData = "";
            bases.AS_Execute("prov", "borrar", ref prms, ref ownerData);
            Assert.Equal("prov: borrar p", prms);
        }

        [Fact]
        public void Generic_SendsTheData_DBNullAsEmptyAndNonArrayEscapes()
        {
            KNmBases bases = Connect();
            object dataOut;
            Assert.Equal(2, bases.Generic(new object[] { "a", "b" }, out dataOut));
            // The server prepends the user and the session's company; company is null because
            // AsignaEmpresa was not called in this session.
            Assert.Equal(new object[] { "ana", null, "a", "b" }, (object[])dataOut);
            // DBNull is sent as one empty string: the returned length is 1 and dataOut ends with
            // that single empty element.
            Assert.Equal(1, bases.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", null, "" }, (object[])dataOut);
            Assert.Throws<InvalidCastException>(() => bases.Generic("a", out dataOut));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            KNmBases bases = Connect();
            // One minute each way allows for the time the call takes on the same machine.
            Assert.InRange(bases.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ForwardsTheProgramCode()
        {
            KNmBases bases = Connect();
            bases.ActualizarSalidas("P01");
            // An empty program code makes the server fault, and its text becomes the message.
            Assert.Equal("Falta el código del programa.", Assert.Throws<COMException>(() => bases.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsThePathAndParameters()
        {
            KNmBases bases = Connect();
            object dataOut;
            bases.BuscarPathProgramaArreglo(new object[] { "nomina", "P01" }, "x=1", "A", "ana", out dataOut);
            // The program array is joined with slashes, and the other three arguments come back as
            // given.
            Assert.Equal(new object[] { "nomina/P01", "x=1", "A", "ana" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsHowManyWereGenerated()
        {
            KNmBases bases = Connect();
            Assert.Equal(3, bases.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheSessionsCompany()
        {
            KNmBases bases = Connect();
            // The company is kept per session, so the EjecutarSQL call below on the same instance
            // sees 42.
            bases.AsignaEmpresa(new object[] { 42 });
            object dataOut;
            string error;
            bases.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
            Assert.Equal(new object[] { "SELECT 1", "ana", 42 }, (object[])dataOut);
        }

        [Fact]
        public void EjecutarSQL_RunsTheStatementAndRefusesAnEmptyOne()
        {
            KNmBases bases = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, bases.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("SELECT 1", ((object[])dataOut)[0]);
            Assert.NotEqual(0, bases.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía.", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmBases bases = Connect();
            bases.Dispose();
            // After Dispose the channel is closed, and a call throws COMException whose message
            // names the disposed object.
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => bases.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void LostConnection_ApplyUpdatesAndEjecutarSQLReconnect_OthersThrowTheFixedText()
        {
            // Three separate instances are opened so that each one's first call after the restart
            // is the call under test.
            KNmBases apply = Connect(), sql = Connect(), other = Connect();
            // The new server process has no sessions and no logins, so a call that succeeds has to
            // connect and log in again.
            server.Restart();

            int errorCount;
            object ownerData = "", dataOut;
            string error;
            Assert.Equal(DBNull.Value, apply.AS_ApplyUpdates("reconectar", "x", 0, out errorCount, ref ownerData));
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // dataOut[1] is the session user, so ana here shows that the reconnect logged in again
            // as ana.
            Assert.Equal("ana", ((object[])dataOut)[1]);
            // A call with no reconnect fails with the fixed text instead.
            Assert.StartsWith(NoConnection, Assert.Throws<COMException>(() => other.AS_GetProviderNames()).Message);
        }
    }
}
