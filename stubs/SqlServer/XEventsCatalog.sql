-- Stand-in for SQL Server's Extended Events catalog and event session views: the tables the stand-in server
-- creates in its attached "sys" database. Text columns compare case-insensitively, like the server's default collation.
CREATE TABLE sys.dm_xe_packages (name TEXT COLLATE NOCASE, guid TEXT COLLATE NOCASE, description TEXT COLLATE NOCASE,
	capabilities INTEGER, capabilities_desc TEXT COLLATE NOCASE, module_guid TEXT COLLATE NOCASE);
CREATE TABLE sys.dm_xe_objects (name TEXT COLLATE NOCASE, object_type TEXT COLLATE NOCASE, package_guid TEXT COLLATE NOCASE,
	description TEXT COLLATE NOCASE, capabilities INTEGER, capabilities_desc TEXT COLLATE NOCASE, type_name TEXT COLLATE NOCASE,
	type_package_guid TEXT COLLATE NOCASE, type_size INTEGER);
CREATE TABLE sys.dm_xe_object_columns (name TEXT COLLATE NOCASE, column_id INTEGER, object_name TEXT COLLATE NOCASE,
	object_package_guid TEXT COLLATE NOCASE, type_name TEXT COLLATE NOCASE, type_package_guid TEXT COLLATE NOCASE,
	column_type TEXT COLLATE NOCASE, column_value TEXT COLLATE NOCASE, capabilities INTEGER, description TEXT COLLATE NOCASE);
CREATE TABLE sys.dm_xe_map_values (name TEXT COLLATE NOCASE, object_package_guid TEXT COLLATE NOCASE, map_key INTEGER,
	map_value TEXT COLLATE NOCASE);
CREATE TABLE sys.server_event_sessions (event_session_id INTEGER, name TEXT COLLATE NOCASE, max_dispatch_latency INTEGER);
CREATE TABLE sys.server_event_session_events (event_session_id INTEGER, event_id INTEGER, name TEXT COLLATE NOCASE,
	package TEXT COLLATE NOCASE, module TEXT COLLATE NOCASE, predicate TEXT);
CREATE TABLE sys.server_event_session_actions (event_session_id INTEGER, event_id INTEGER, name TEXT COLLATE NOCASE,
	package TEXT COLLATE NOCASE, module TEXT COLLATE NOCASE);
CREATE TABLE sys.server_event_session_targets (event_session_id INTEGER, target_id INTEGER, name TEXT COLLATE NOCASE,
	package TEXT COLLATE NOCASE, module TEXT COLLATE NOCASE);
CREATE TABLE sys.server_event_session_fields (event_session_id INTEGER, object_id INTEGER, name TEXT COLLATE NOCASE, value);
CREATE TABLE sys.dm_xe_sessions (address BLOB, name TEXT COLLATE NOCASE, create_time TEXT);
CREATE TABLE sys.dm_xe_session_targets (event_session_address BLOB, target_name TEXT COLLATE NOCASE,
	target_package_guid TEXT COLLATE NOCASE, execution_count INTEGER, execution_duration_ms INTEGER, target_data TEXT);
-- Filled from the event files on disk before a query that reads sys.fn_xe_file_target_read_file.
CREATE TABLE sys.xe_file_rows (module_guid TEXT COLLATE NOCASE, package_guid TEXT COLLATE NOCASE, object_name TEXT COLLATE NOCASE,
	event_data TEXT, file_name TEXT COLLATE NOCASE, file_offset INTEGER);
-- SERVERPROPERTY('name') reads this table.
CREATE TABLE sys.serverproperty_values (name TEXT COLLATE NOCASE, value);

-- Catalog rows name their package by a tag; the tags become package guids at the end.
CREATE TEMP TABLE xe_tags (tag TEXT, g TEXT);
INSERT INTO xe_tags VALUES ('p0', '60aa9fbf-673b-4553-b7ed-71dca7f5e972'), ('ss', '655fd93f-3364-40d5-b2ba-330f7ffb6491'),
	('sm', 'af07f466-a045-46dc-8c3d-869d50ef4e2a'), ('os', 'bd97cc63-3f38-4922-aa93-607bd12e78b2'),
	('sa', '9f0fd3a6-8a3d-412a-85ed-dd060f7000a2');

INSERT INTO sys.dm_xe_packages VALUES
	('package0', 'p0', 'Default package. Contains all standard types, maps, compare operators, actions and targets', 256, 'utility', '0a824f05-9a95-437b-af9e-1382a1f26256'),
	('sqlserver', 'ss', 'Extended events for Microsoft SQL Server', NULL, NULL, '884c6ab2-b114-48ef-81e6-65c6e1385999'),
	('sqlserver', 'sm', 'Extended events for Microsoft SQL Server', NULL, NULL, 'ac0eacad-f9d5-4e87-94dd-d08393bb67ac'),
	('sqlos', 'os', 'Extended events for SQL Operating System', NULL, NULL, '0a824f05-9a95-437b-af9e-1382a1f26256'),
	('SecAudit', 'sa', 'Security Audit Events', 1, 'private', '884c6ab2-b114-48ef-81e6-65c6e1385999');

INSERT INTO sys.dm_xe_objects (name, object_type, package_guid, description, capabilities, capabilities_desc, type_name, type_package_guid, type_size) VALUES
	('null', 'type', 'p0', 'Null type', 256, 'sign_extended', NULL, NULL, 0),
	('boolean', 'type', 'p0', 'Boolean value', 256, 'sign_extended', NULL, NULL, 1),
	('int16', 'type', 'p0', 'Signed 16-bit integer', 256, 'sign_extended', NULL, NULL, 2),
	('int32', 'type', 'p0', 'Signed 32-bit integer', 256, 'sign_extended', NULL, NULL, 4),
	('int64', 'type', 'p0', 'Signed 64-bit integer', 256, 'sign_extended', NULL, NULL, 8),
	('uint16', 'type', 'p0', 'Unsigned 16-bit integer', NULL, NULL, NULL, NULL, 2),
	('uint32', 'type', 'p0', 'Unsigned 32-bit integer', NULL, NULL, NULL, NULL, 4),
	('uint64', 'type', 'p0', 'Unsigned 64-bit integer', NULL, NULL, NULL, NULL, 8),
	('float64', 'type', 'p0', '64-bit floating point number', NULL, NULL, NULL, NULL, 8),
	('guid', 'type', 'p0', 'GUID', NULL, NULL, NULL, NULL, 16),
	('unicode_string', 'type', 'p0', 'Unicode string', NULL, NULL, NULL, NULL, 0),
	('ansi_string', 'type', 'p0', 'ANSI string', NULL, NULL, NULL, NULL, 0),
	('etw_channel', 'map', 'p0', 'ETW channel', NULL, NULL, NULL, NULL, 0),
	('keyword_map', 'map', 'ss', 'Event grouping keywords', NULL, NULL, NULL, NULL, 0),
	('call_result_type', 'map', 'ss', 'Result of a call', NULL, NULL, NULL, NULL, 0),
	('keyword_map', 'map', 'os', 'Event grouping keywords', NULL, NULL, NULL, NULL, 0),
	('sql_batch_starting', 'event', 'ss', 'Occurs when a Transact-SQL batch has started.', NULL, NULL, NULL, NULL, NULL),
	('sql_batch_completed', 'event', 'ss', 'Occurs when a Transact-SQL batch has finished executing.', NULL, NULL, NULL, NULL, NULL),
	('rpc_completed', 'event', 'ss', 'Occurs when a remote procedure call has completed.', NULL, NULL, NULL, NULL, NULL),
	('sql_statement_completed', 'event', 'ss', 'Occurs when a Transact-SQL statement has completed.', NULL, NULL, NULL, NULL, NULL),
	('login', 'event', 'ss', 'Occurs when a successful connection is made to the Server.', NULL, NULL, NULL, NULL, NULL),
	('logout', 'event', 'ss', 'Occurs when a user logs out from the server.', NULL, NULL, NULL, NULL, NULL),
	('error_reported', 'event', 'ss', 'Occurs when an error is reported.', NULL, NULL, NULL, NULL, NULL),
	('error_reported', 'event', 'sm', 'Occurs when an error is reported.', NULL, NULL, NULL, NULL, NULL),
	('wait_info', 'event', 'os', 'Occurs when there is a wait on a SQLOS controlled resource.', NULL, NULL, NULL, NULL, NULL),
	('audit_event', 'event', 'sa', 'Occurs when an audit is written.', 1, 'private', NULL, NULL, NULL),
	('client_app_name', 'action', 'ss', 'Collect client application name', NULL, NULL, 'unicode_string', 'p0', 0),
	('client_hostname', 'action', 'ss', 'Collect client hostname', NULL, NULL, 'unicode_string', 'p0', 0),
	('database_name', 'action', 'ss', 'Collect current database name', NULL, NULL, 'unicode_string', 'p0', 0),
	('session_id', 'action', 'ss', 'Collect session ID', NULL, NULL, 'uint16', 'p0', 2),
	('sql_text', 'action', 'ss', 'Collect SQL text', NULL, NULL, 'unicode_string', 'p0', 0),
	('username', 'action', 'ss', 'Collect username', NULL, NULL, 'unicode_string', 'p0', 0),
	('counter', 'pred_source', 'p0', 'Counts the number of times evaluated.', NULL, NULL, 'uint64', 'p0', 8),
	('cpu_id', 'pred_source', 'os', 'Get current CPU ID', NULL, NULL, 'uint32', 'p0', 4),
	('client_app_name', 'pred_source', 'ss', 'Get the current client application name', NULL, NULL, 'unicode_string', 'p0', 0),
	('client_hostname', 'pred_source', 'ss', 'Get the current client hostname', NULL, NULL, 'unicode_string', 'p0', 0),
	('database_name', 'pred_source', 'ss', 'Get the current database name', NULL, NULL, 'unicode_string', 'p0', 0),
	('session_id', 'pred_source', 'ss', 'Get the current session ID', NULL, NULL, 'uint16', 'p0', 2),
	('username', 'pred_source', 'ss', 'Get the current username', NULL, NULL, 'unicode_string', 'p0', 0),
	('equal_int64', 'pred_compare', 'p0', 'Equality operator between two 64-bit signed int values', NULL, NULL, 'int64', 'p0', NULL),
	('not_equal_int64', 'pred_compare', 'p0', 'Inequality operator between two 64-bit signed int values', NULL, NULL, 'int64', 'p0', NULL),
	('greater_than_int64', 'pred_compare', 'p0', 'Greater than operator between two 64-bit signed int values', NULL, NULL, 'int64', 'p0', NULL),
	('less_than_int64', 'pred_compare', 'p0', 'Less than operator between two 64-bit signed int values', NULL, NULL, 'int64', 'p0', NULL),
	('greater_than_equal_int64', 'pred_compare', 'p0', 'Greater than or equal operator between two 64-bit signed int values', NULL, NULL, 'int64', 'p0', NULL),
	('less_than_equal_int64', 'pred_compare', 'p0', 'Less than or equal operator between two 64-bit signed int values', NULL, NULL, 'int64', 'p0', NULL),
	('equal_uint64', 'pred_compare', 'p0', 'Equality operator between two 64-bit unsigned int values', NULL, NULL, 'uint64', 'p0', NULL),
	('not_equal_uint64', 'pred_compare', 'p0', 'Inequality operator between two 64-bit unsigned int values', NULL, NULL, 'uint64', 'p0', NULL),
	('greater_than_uint64', 'pred_compare', 'p0', 'Greater than operator between two 64-bit unsigned int values', NULL, NULL, 'uint64', 'p0', NULL),
	('less_than_uint64', 'pred_compare', 'p0', 'Less than operator between two 64-bit unsigned int values', NULL, NULL, 'uint64', 'p0', NULL),
	('greater_than_equal_uint64', 'pred_compare', 'p0', 'Greater than or equal operator between two 64-bit unsigned int values', NULL, NULL, 'uint64', 'p0', NULL),
	('less_than_equal_uint64', 'pred_compare', 'p0', 'Less than or equal operator between two 64-bit unsigned int values', NULL, NULL, 'uint64', 'p0', NULL),
	('equal_unicode_string', 'pred_compare', 'p0', 'Equality operator between two UNICODE string values', NULL, NULL, 'unicode_string', 'p0', NULL),
	('not_equal_unicode_string', 'pred_compare', 'p0', 'Inequality operator between two UNICODE string values', NULL, NULL, 'unicode_string', 'p0', NULL),
	('greater_than_unicode_string', 'pred_compare', 'p0', 'Greater than operator between two UNICODE string values', NULL, NULL, 'unicode_string', 'p0', NULL),
	('less_than_unicode_string', 'pred_compare', 'p0', 'Less than operator between two UNICODE string values', NULL, NULL, 'unicode_string', 'p0', NULL),
	('greater_than_equal_unicode_string', 'pred_compare', 'p0', 'Greater than or equal operator between two UNICODE string values', NULL, NULL, 'unicode_string', 'p0', NULL),
	('less_than_equal_unicode_string', 'pred_compare', 'p0', 'Less than or equal operator between two UNICODE string values', NULL, NULL, 'unicode_string', 'p0', NULL),
	('equal_boolean', 'pred_compare', 'p0', 'Equality operator between two Boolean values', NULL, NULL, 'boolean', 'p0', NULL),
	('not_equal_boolean', 'pred_compare', 'p0', 'Inequality operator between two Boolean values', NULL, NULL, 'boolean', 'p0', NULL),
	('like_i_sql_unicode_string', 'pred_compare', 'ss', 'LIKE operator between two SQL UNICODE string values, case-insensitive', NULL, NULL, 'unicode_string', 'p0', NULL),
	('equal_i_sql_unicode_string', 'pred_compare', 'ss', 'Equality operator between two SQL UNICODE string values, case-insensitive', NULL, NULL, 'unicode_string', 'p0', NULL),
	('event_file', 'target', 'p0', 'Use the event_file target to save the event data to an XEL file, which can be archived and used for later analysis and review.', NULL, NULL, NULL, NULL, NULL),
	('asynchronous_file_target', 'target', 'p0', 'Asynchronous file target', NULL, NULL, NULL, NULL, NULL);

-- The data columns of the events.
INSERT INTO sys.dm_xe_object_columns (name, column_id, object_name, object_package_guid, type_name, type_package_guid, column_type, column_value, description) VALUES
	('batch_text', 0, 'sql_batch_starting', 'ss', 'unicode_string', 'p0', 'data', NULL, 'The text of the batch'),
	('cpu_time', 0, 'sql_batch_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The CPU time (in microseconds) used by the batch'),
	('duration', 1, 'sql_batch_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The time (in microseconds) that it took to execute the batch'),
	('physical_reads', 2, 'sql_batch_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The number of physical page reads issued by the batch'),
	('logical_reads', 3, 'sql_batch_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The number of logical page reads issued by the batch'),
	('writes', 4, 'sql_batch_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The number of page writes issued by the batch'),
	('row_count', 5, 'sql_batch_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The number of rows returned or affected by the batch'),
	('result', 6, 'sql_batch_completed', 'ss', 'call_result_type', 'ss', 'data', NULL, 'The result of the batch'),
	('batch_text', 7, 'sql_batch_completed', 'ss', 'unicode_string', 'p0', 'data', NULL, 'The text of the batch'),
	('cpu_time', 0, 'rpc_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The CPU time (in microseconds) used by the RPC'),
	('duration', 1, 'rpc_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The time (in microseconds) that it took to execute the RPC'),
	('row_count', 2, 'rpc_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The number of rows returned by the RPC'),
	('result', 3, 'rpc_completed', 'ss', 'call_result_type', 'ss', 'data', NULL, 'The result of the RPC'),
	('object_name', 4, 'rpc_completed', 'ss', 'unicode_string', 'p0', 'data', NULL, 'The name of the called procedure'),
	('statement', 5, 'rpc_completed', 'ss', 'unicode_string', 'p0', 'data', NULL, 'The text of the call'),
	('duration', 0, 'sql_statement_completed', 'ss', 'int64', 'p0', 'data', NULL, 'The time (in microseconds) that it took to execute the statement'),
	('cpu_time', 1, 'sql_statement_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The CPU time (in microseconds) used by the statement'),
	('row_count', 2, 'sql_statement_completed', 'ss', 'uint64', 'p0', 'data', NULL, 'The number of rows returned or affected by the statement'),
	('statement', 3, 'sql_statement_completed', 'ss', 'unicode_string', 'p0', 'data', NULL, 'The text of the statement'),
	('is_cached', 0, 'login', 'ss', 'boolean', 'p0', 'data', NULL, 'The connection was reused from the pool'),
	('database_id', 1, 'login', 'ss', 'uint16', 'p0', 'data', NULL, 'The ID of the database'),
	('is_cached', 0, 'logout', 'ss', 'boolean', 'p0', 'data', NULL, 'The connection was reused from the pool'),
	('duration', 1, 'logout', 'ss', 'uint64', 'p0', 'data', NULL, 'The time (in microseconds) the session was connected'),
	('error_number', 0, 'error_reported', 'ss', 'int32', 'p0', 'data', NULL, 'The error number'),
	('severity', 1, 'error_reported', 'ss', 'int32', 'p0', 'data', NULL, 'The error severity'),
	('state', 2, 'error_reported', 'ss', 'int32', 'p0', 'data', NULL, 'The error state'),
	('message', 3, 'error_reported', 'ss', 'unicode_string', 'p0', 'data', NULL, 'The text of the error message'),
	('error_number', 0, 'error_reported', 'sm', 'int32', 'p0', 'data', NULL, 'The error number'),
	('severity', 1, 'error_reported', 'sm', 'int32', 'p0', 'data', NULL, 'The error severity'),
	('message', 2, 'error_reported', 'sm', 'unicode_string', 'p0', 'data', NULL, 'The text of the error message'),
	('duration', 0, 'wait_info', 'os', 'uint64', 'p0', 'data', NULL, 'The total wait time (in milliseconds)'),
	('signal_duration', 1, 'wait_info', 'os', 'uint64', 'p0', 'data', NULL, 'The signal wait time (in milliseconds)'),
	('succeeded', 0, 'audit_event', 'sa', 'boolean', 'p0', 'data', NULL, 'The action succeeded');

-- The readonly CHANNEL and KEYWORD columns of the events: map keys.
CREATE TEMP TABLE xe_event_maps (event TEXT, package TEXT, channel TEXT, keyword TEXT, keyword_package TEXT);
INSERT INTO xe_event_maps VALUES
	('sql_batch_starting', 'ss', '3', '2', 'ss'), ('sql_batch_completed', 'ss', '3', '2', 'ss'), ('rpc_completed', 'ss', '3', '2', 'ss'),
	('sql_statement_completed', 'ss', '3', '2', 'ss'), ('login', 'ss', '3', '4', 'ss'), ('logout', 'ss', '3', '4', 'ss'),
	('error_reported', 'ss', '1', '1', 'ss'), ('error_reported', 'sm', '1', '1', 'ss'), ('wait_info', 'os', '3', '1', 'os'),
	('audit_event', 'sa', '1', '8', 'ss');
INSERT INTO sys.dm_xe_object_columns (name, column_id, object_name, object_package_guid, type_name, type_package_guid, column_type, column_value, description)
	SELECT 'CHANNEL', 2, event, package, 'etw_channel', 'p0', 'readonly', channel, 'Event ETW channel' FROM xe_event_maps
	UNION ALL SELECT 'KEYWORD', 3, event, package, 'keyword_map', keyword_package, 'readonly', keyword, 'Event ETW keyword' FROM xe_event_maps;
DROP TABLE xe_event_maps;

INSERT INTO sys.dm_xe_map_values VALUES
	('etw_channel', 'p0', 1, 'Admin'), ('etw_channel', 'p0', 2, 'Operational'), ('etw_channel', 'p0', 3, 'Analytic'),
	('etw_channel', 'p0', 4, 'Debug'),
	('keyword_map', 'ss', 1, 'errors'), ('keyword_map', 'ss', 2, 'execution'), ('keyword_map', 'ss', 4, 'session'),
	('keyword_map', 'ss', 8, 'security'),
	('keyword_map', 'os', 1, 'wait_info'),
	('call_result_type', 'ss', 0, 'OK'), ('call_result_type', 'ss', 1, 'Error'), ('call_result_type', 'ss', 2, 'Abort');

UPDATE sys.dm_xe_packages SET guid = (SELECT g FROM xe_tags WHERE tag = guid);
UPDATE sys.dm_xe_objects SET package_guid = (SELECT g FROM xe_tags WHERE tag = package_guid),
	type_package_guid = (SELECT g FROM xe_tags WHERE tag = type_package_guid);
UPDATE sys.dm_xe_object_columns SET object_package_guid = (SELECT g FROM xe_tags WHERE tag = object_package_guid),
	type_package_guid = (SELECT g FROM xe_tags WHERE tag = type_package_guid);
UPDATE sys.dm_xe_map_values SET object_package_guid = (SELECT g FROM xe_tags WHERE tag = object_package_guid);
DROP TABLE xe_tags;
