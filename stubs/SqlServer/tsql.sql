-- Part of the SQL Server stand-in (see Program.cs): what makes PostgreSQL answer the T-SQL that the programs
-- send, loaded by stubs/start.sh into each database before CallaTo/Database (the schema dbo is SQL Server's).
create schema if not exists dbo;
create schema if not exists sys;
set search_path = dbo, public;

-- sys.objects: the procedures (PL/pgSQL functions), tables and views of dbo
create view sys.objects as
    select p.oid::int as object_id, p.proname::varchar as name,
           (case when p.proname like 'fn%' then 'TF' else 'P' end)::varchar as type
    from pg_proc p join pg_namespace n on n.oid = p.pronamespace
    where n.nspname = 'dbo'
    union all
    select c.oid::int, c.relname::varchar, (case c.relkind when 'v' then 'V' else 'U' end)::varchar
    from pg_class c join pg_namespace n on n.oid = c.relnamespace
    where n.nspname = 'dbo' and c.relkind in ('r', 'v');

-- OBJECT_ID(N'[dbo].[name]'): the id of a dbo object, NULL when there is none
create function dbo.object_id(objectname text) returns int language sql stable as $$
    select o.object_id from sys.objects o
    where o.name = lower(replace(replace(regexp_replace(objectname, '^.*\.', ''), '[', ''), ']', ''))
    limit 1
$$;

-- a bit column compared with 1 or 0 (isdashboard=1)
create function dbo.booleqint(boolean, integer) returns boolean language sql immutable as $$ select $1 = ($2 <> 0) $$;
create operator dbo.= (leftarg = boolean, rightarg = integer, function = dbo.booleqint);

-- SQL Server's sp_tablecollations_100 N'[schema].[table]', which SqlBulkCopy asks before a bulk load: one
-- row per column of the table, in column order; no collation names (the stand-in keeps PostgreSQL's)
create function sp_tablecollations_100(object text)
returns table (colid int, name varchar, tds_collation bytea, collation_name varchar) language sql stable as $$
    select a.attnum::int, a.attname::varchar, null::bytea, null::varchar
    from pg_attribute a
    where a.attrelid = (
            select c.oid from pg_class c join pg_namespace n on n.oid = c.relnamespace
            where c.relname = lower(split_part(replace(replace(object, '[', ''), ']', ''), '.', -1))
              and (n.nspname = lower(nullif(split_part(replace(replace(object, '[', ''), ']', ''), '.', -2), ''))
                   or (nullif(split_part(replace(replace(object, '[', ''), ']', ''), '.', -2), '') is null
                       and n.nspname = any (current_schemas(false))))
            limit 1)
      and a.attnum > 0 and not a.attisdropped
    order by a.attnum
$$;

-- T-SQL joins strings with +
create operator + (leftarg = text, rightarg = text, function = textcat);
