/* Stand-in for the native tscommon.dll: the LogViewer calls that LogMover declares, on the
   SQLite database log.db in the folder that PVDATA names. One log file is open at a time. */
#include <stdio.h>
#include <stdlib.h>
#include <sqlite3.h>

static sqlite3 *m_db;

/* Opens log.db read-write without creating it; returns the handle 1, or 0 when it can't. */
short LogViewerOpenLogFile(void)
{
	char path[4096];
	const char *pvdata = getenv("PVDATA");
	if (pvdata == NULL || m_db != NULL) return 0;
	snprintf(path, sizeof path, "%s/log.db", pvdata);
	if (sqlite3_open_v2(path, &m_db, SQLITE_OPEN_READWRITE, NULL) != SQLITE_OK)
	{
		sqlite3_close(m_db);
		m_db = NULL;
		return 0;
	}
	return 1;
}

void LogViewerCloseLogfile(short fileNum)
{
	if (fileNum != 1) return;
	sqlite3_close(m_db);
	m_db = NULL;
}

/* Deletes the QLM record whose LLOGID is logID. */
void LogViewerDeleteLogfile(short fileNum, const char *logID)
{
	sqlite3_stmt *statement;
	if (fileNum != 1 || m_db == NULL) return;
	if (sqlite3_prepare_v2(m_db, "DELETE FROM QLM WHERE LLOGID = ?1", -1, &statement, NULL) != SQLITE_OK) return;
	sqlite3_bind_text(statement, 1, logID, -1, SQLITE_TRANSIENT);
	sqlite3_step(statement);
	sqlite3_finalize(statement);
}
