-- Stand-in for SQL Server: loaded into every PostgreSQL database before its schema, so that the rewritten
-- T-SQL behaves as on the company's SQL Server. The database's search_path puts public before pg_catalog,
-- so these operators win over the built-in ones of the same types.
-- Strings compare as in a case-insensitive collation, trailing spaces ignored; LIKE ignores case.
CREATE FUNCTION ci_eq(text, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT texteq(lower(rtrim($1)), lower(rtrim($2)))';
CREATE FUNCTION ci_ne(text, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT textne(lower(rtrim($1)), lower(rtrim($2)))';
CREATE FUNCTION ci_lt(text, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT text_lt(lower(rtrim($1)), lower(rtrim($2)))';
CREATE FUNCTION ci_gt(text, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT text_gt(lower(rtrim($1)), lower(rtrim($2)))';
CREATE FUNCTION ci_le(text, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT text_le(lower(rtrim($1)), lower(rtrim($2)))';
CREATE FUNCTION ci_ge(text, text) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT text_ge(lower(rtrim($1)), lower(rtrim($2)))';
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = text, FUNCTION = ci_eq);
CREATE OPERATOR <> (LEFTARG = text, RIGHTARG = text, FUNCTION = ci_ne);
CREATE OPERATOR < (LEFTARG = text, RIGHTARG = text, FUNCTION = ci_lt);
CREATE OPERATOR > (LEFTARG = text, RIGHTARG = text, FUNCTION = ci_gt);
CREATE OPERATOR <= (LEFTARG = text, RIGHTARG = text, FUNCTION = ci_le);
CREATE OPERATOR >= (LEFTARG = text, RIGHTARG = text, FUNCTION = ci_ge);
CREATE OPERATOR ~~ (LEFTARG = text, RIGHTARG = text, FUNCTION = texticlike);
CREATE OPERATOR !~~ (LEFTARG = text, RIGHTARG = text, FUNCTION = texticnlike);
-- + joins strings; a date plus or minus a number moves it by days.
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE FUNCTION ts_add(timestamp, integer) RETURNS timestamp IMMUTABLE LANGUAGE sql AS 'SELECT $1 + $2 * interval ''1 day''';
CREATE FUNCTION ts_sub(timestamp, integer) RETURNS timestamp IMMUTABLE LANGUAGE sql AS 'SELECT $1 - $2 * interval ''1 day''';
CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = ts_add);
CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = ts_sub);
-- A date compared with a number compares with that many days after 1900-01-01 (Cycle_End_Date < 0.0).
CREATE FUNCTION ts_lt_num(timestamp, numeric) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 < timestamp ''1900-01-01'' + $2 * interval ''1 day''';
CREATE FUNCTION ts_gt_num(timestamp, numeric) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 > timestamp ''1900-01-01'' + $2 * interval ''1 day''';
CREATE OPERATOR < (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = ts_lt_num);
CREATE OPERATOR > (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = ts_gt_num);
-- bit columns compare with and take 0 and 1.
CREATE FUNCTION bit_eq(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION bit_ne(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> ($2 <> 0)';
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bit_eq);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bit_ne);
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
-- The catalog views the code reads.
CREATE SCHEMA sys;
CREATE VIEW sys.objects AS
    SELECT c.oid::integer AS object_id, c.relname::text AS name, CASE c.relkind WHEN 'r' THEN 'U' ELSE 'V' END AS type
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v');
CREATE VIEW sys.tables AS SELECT object_id, name FROM sys.objects WHERE type = 'U';
CREATE VIEW sys.columns AS
    SELECT a.attrelid::integer AS object_id, a.attname::text AS name, a.attnum::integer AS column_id
    FROM pg_attribute a JOIN sys.objects o ON o.object_id = a.attrelid::integer WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE FUNCTION object_id(text) RETURNS integer STABLE LANGUAGE sql AS
    'SELECT object_id FROM sys.objects WHERE name = regexp_replace(replace(replace($1, ''['', ''''), '']'', ''''), ''^.*\.'', '''')';
-- Catalog names too (INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Company').
CREATE FUNCTION ci_name_eq(name, name) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT texteq(lower($1::text), lower($2::text))';
CREATE OPERATOR = (LEFTARG = name, RIGHTARG = name, FUNCTION = ci_name_eq);
