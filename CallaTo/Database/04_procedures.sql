-- 04: the stored procedures, as PL/pgSQL or SQL functions that return the result sets that the code
-- reads (a procedure with several result sets returns one refcursor per set), and the table types of
-- their table-valued parameters.

-- @Fav and @FavUsers of prPostFavouriteReport: the columns of ImportXmlData.FavouriteReport and
-- ImportXmlData.FavouriteReportUsers, in their order
create type favouritereporttype as (
    id varchar, controlid varchar, userid varchar, reporttitle varchar, criteria text, format varchar,
    action varchar, frequency varchar, executedon varchar, executeperuser varchar, iscompanydashboard varchar,
    sendmailas varchar, dayfrequency varchar, sendat varchar, timefrequency varchar, startendtime varchar,
    criteriacontrolvalue text
);

create type favouritereportuserstype as (
    favouriteid varchar, userid varchar, isdashboard varchar, graphtype varchar, ispreprocessed varchar, displayorder varchar
);

-- Is a scheduled favourite due now? Frequency 1 daily, 2 weekly, 3 fortnightly, 4 monthly, 5 quarterly
-- (1, 7, 15, 30, 90 days since it was last executed), 6 half-yearly, 7 yearly; a DayFrequency of N > 0
-- days replaces the frequency's days; not before its SendAt time of day. Never executed: due.
create function fnfavouritedue(frequency varchar, dayfrequency varchar, sendat varchar, executedon varchar)
returns boolean language sql stable as $$
    select frequency in ('1', '2', '3', '4', '5', '6', '7')
       and (coalesce(trim(sendat), '') = '' or localtime >= trim(sendat)::time)
       and (coalesce(trim(executedon), '') = '' or trim(executedon)::timestamp < '1900-01-02'
            or case
                 when trim(dayfrequency) ~ '^[0-9]+$' and trim(dayfrequency)::int > 0
                     then current_date - trim(executedon)::date >= trim(dayfrequency)::int
                 when frequency = '6' then trim(executedon)::date <= current_date - interval '6 months'
                 when frequency = '7' then trim(executedon)::date <= current_date - interval '1 year'
                 else current_date - trim(executedon)::date >=
                      case frequency when '1' then 1 when '2' then 7 when '3' then 15 when '4' then 30 else 90 end
               end)
$$;

-- The reports of one run: a row for each user of each scheduled favourite (Action 1) that is due.
-- script is the favourite's Criteria: the SQL statement that gives the report's data; OutputFileName
-- is <user>_<title> <date> (the run puts its time in place of the date); copyfileto lists, as
-- "<favourite>_<user>,", the users who get a pre-processed copy of the report (IsPreProcessed 1); ExecutedOn is
-- this run's time, which the run writes back into the favourite file; GraphType the chart of format 5.
create function prpostfavouritereport(fav favouritereporttype[], favusers favouritereportuserstype[])
returns table ("Id" int, "FavouriteId" varchar, "cdate" timestamp, "script" text, "format" varchar,
               "Executed" boolean, "ExecutedOn" timestamp, "OutputFileName" varchar, "mailto" varchar,
               "copyfileto" varchar, "SendMailAs" varchar, "ControlId" numeric(18, 3), "GraphType" varchar)
language sql stable as $$
    select (row_number() over (order by f.id, u.userid))::int, f.id, localtimestamp(0), f.criteria, f.format,
           false, localtimestamp(0),
           (u.userid || '_' || f.reporttitle || ' ' || to_char(current_date, 'DD-Mon-YYYY'))::varchar, m.emailid,
           coalesce((select string_agg(f.id || '_' || p.userid || ',', '' order by p.userid) from unnest(favusers) p
                     where p.favouriteid = f.id and p.ispreprocessed = '1'), '')::varchar,
           coalesce(nullif(trim(f.sendmailas), ''), '2')::varchar, nullif(trim(f.controlid), '')::numeric(18, 3),
           coalesce(u.graphtype, '')::varchar
    from unnest(fav) f
    join unnest(favusers) u on u.favouriteid = f.id
    join usermaster m on m.id = u.userid
    where f.action = '1' and fnfavouritedue(f.frequency, f.dayfrequency, f.sendat, f.executedon)
$$;

-- The same without table-valued parameters, from the FAVOURITEREPORT tables: posts the due favourites
-- into POSTFAVOURITEREPORTMASTER for the next run (processDataUsingPostTable) and stamps them executed
create function prpostfavouritereport() returns void language sql as $$
    insert into postfavouritereportmaster (script, format, outputfilename, mailto, copyfileto, sendmailas)
    select f.criteria, f.format, u.userid || '_' || f.reporttitle || ' ' || to_char(current_date, 'DD-Mon-YYYY'), m.emailid,
           coalesce((select string_agg(f.id || '_' || p.userid || ',', '' order by p.userid) from favouritereportusers p
                     where p.favouriteid = f.id and p.ispreprocessed), ''),
           f.sendmailas
    from favouritereport f join favouritereportusers u on u.favouriteid = f.id join usermaster m on m.id = u.userid
    where f.action = 1 and fnfavouritedue(f.frequency::varchar, f.dayfrequency, f.sendat, to_char(f.executedon, 'YYYY-MM-DD HH24:MI'))
    order by f.id, u.userid;
    update favouritereport f set executedon = localtimestamp(0)
    where f.action = 1 and fnfavouritedue(f.frequency::varchar, f.dayfrequency, f.sendat, to_char(f.executedon, 'YYYY-MM-DD HH24:MI'));
$$;

-- Dealer-wise favourites: once a day, each distributor's upload snapshot (prDumpReport '4': its sales,
-- purchases and adjustments of the day) posted for the distributor's user, named
-- "<user>_Upload Snapshot For <from> To <to>" (the run reads the user and the period from the name)
create function prdealerwisefavouritereport() returns void language sql as $$
    insert into postfavouritereportmaster (script, format, outputfilename, mailto, sendmailas)
    select format('exec prDumpReport ''%s'',''4'',''%s'',''%s''', n.userid, n.day, n.day), '10', n.name, n.emailid, '2'
    from (select distinct d.userid, u.emailid, to_char(current_date, 'DD-Mon-YYYY') as day,
                 d.userid || '_Upload Snapshot For ' || to_char(current_date, 'DD-Mon-YYYY') || ' To ' || to_char(current_date, 'DD-Mon-YYYY') as name
          from distributormaster d join usermaster u on u.id = d.userid where u.emailid <> '') n
    where not exists (select 1 from postfavouritereportmaster p where p.outputfilename = n.name);
$$;

-- The area level master anew from the area tree: each area with its level and its zone
create function prarealevelmaster() returns void language sql as $$
    delete from arealevelmaster;
    insert into arealevelmaster (areaid, area, levelid, zoneid, zone)
    select a.areaid, s.name, a.levelid, z.zoneid, z.zone
    from areatree a join subgroupmaster s on s.id = a.areaid left join vw_customerareatree z on z.areaid = a.areaid;
$$;
