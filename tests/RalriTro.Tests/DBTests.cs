using System;
using System.Data;
using Xunit;

namespace RalriTro.Tests
{
    public class DBTests
    {
        [Fact]
        public void Connection_ThrowsWhenItsSettingsAreMissing()
        {
            // The test host has no app settings: no retry can open a connection, so none is made.
            Assert.Throws<NullReferenceException>(() => SystemDAL.DB.AggregateCommand("GetNewsPapersCount", CommandType.StoredProcedure, "localhost"));
        }
    }
}
