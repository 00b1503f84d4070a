-- Stand-in for SQL Server: loaded after each seed file of a database, so identity columns carry on after the
-- seeded ids.
DO $$ DECLARE r record; BEGIN
    FOR r IN SELECT table_name, column_name FROM information_schema.columns WHERE table_schema = 'public' AND is_identity = 'YES' LOOP
        EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), GREATEST((SELECT max(%I) FROM %I), 1))', r.table_name, r.column_name, r.column_name, r.table_name);
    END LOOP;
END $$;
