-- SolbeRio's database in PostgreSQL's dialect (loaded by stubs/start.sh, one psql session, in file order).
-- 01: the schema dbo (what makes PostgreSQL answer T-SQL comes before it, from stubs/SqlServer/tsql.sql).
create schema if not exists dbo;
alter database :"DBNAME" set search_path = dbo, public;
-- the files may name functions of later files
set check_function_bodies = off;
set search_path = dbo, public;
