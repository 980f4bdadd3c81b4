-- SolbeRio's database in PostgreSQL's dialect (loaded by stubs/start.sh, one psql session, in file order).
-- 01: the schema dbo, and the few SQL Server objects that the programs' own SQL names.
create schema if not exists dbo;
create schema if not exists sys;
alter database :"DBNAME" set search_path = dbo, public;
-- the files may name functions of later files
set check_function_bodies = off;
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

create function dbo.getdate() returns timestamp language sql stable as $$ select localtimestamp(3) $$;

-- a bit column compared with 1 or 0 (isdashboard=1)
create function dbo.booleqint(boolean, integer) returns boolean language sql immutable as $$ select $1 = ($2 <> 0) $$;
create operator dbo.= (leftarg = boolean, rightarg = integer, function = dbo.booleqint);
