-- 05: the report procedures that favourites run (a favourite's script is "exec <procedure> <args>").
-- Dates come as text ('dd-Mon-yyyy' or 'yyyy-mm-dd'); quantities are shown in cases (quantity divided
-- by the item's bottles per case), values as quantity times rate.

-- the customers and the distributors that a user sees: those of the user and of every user under them
create function fnusercustomers(userid varchar) returns table (customerid varchar) language sql stable as $$
    select distinct c.customerid from customerdivisionsalesman c
    where c.userid in (select usercode from fngetuserchildren(fnusercustomers.userid))
$$;

create function fnuserdistributors(userid varchar) returns table (distributorid varchar) language sql stable as $$
    select d.id from distributormaster d
    where d.userid in (select usercode from fngetuserchildren(fnuserdistributors.userid))
$$;

-- Dump of a user's distributors' lines between two dates: 1 sales, 2 purchases, 3 adjustments
create function prdumpreport(userid varchar, dumptype varchar, fromdate varchar, todate varchar)
returns table ("Distributor" varchar, "VoucherNumber" varchar, "VoucherDate" text, "Party" varchar, "Item" varchar,
               "Quantity" numeric, "FreeQuantity" numeric, "Rate" numeric, "Value" numeric)
language plpgsql stable as $$
begin
    return query execute format(
        'select d.name, t.vouchernumber, to_char(t.voucherdate, ''DD-Mon-YYYY''), coalesce(c.name, t.customerid), coalesce(i.name, t.itemid),
                t.salequantity, t.freequantity, t.prst::numeric, round(t.salequantity * t.prst, 2)
         from %I t join distributormaster d on d.id = t.distributorid
         left join customermaster c on c.id = t.customerid left join itemmaster i on i.id = t.itemid
         where t.distributorid in (select distributorid from fnuserdistributors($1))
           and t.voucherdate >= $2::date and t.voucherdate < $3::date + 1
         order by d.name, t.voucherdate, t.vouchernumber',
        case trim(dumptype) when '1' then 'sales' when '2' then 'purchases' when '3' then 'othertransaction' end)
    using userid, fromdate, todate;
end $$;

-- The audit log between two dates, or one Message row when there is none
create function prselsalixauditlogreport(fromdate varchar, todate varchar) returns refcursor language plpgsql as $$
declare
    result refcursor := 'auditlog';
begin
    if exists (select 1 from auditlog where logdate >= fromdate::date and logdate < todate::date + 1) then
        open result for
            select operation as "Operation", pagename as "PageName", executive as "Executive",
                   to_char(logdate, 'DD-Mon-YYYY') as "Date", to_char(logdate, 'HH24:MI:SS') as "Time",
                   ipaddress as "IPAddress", masterid as "MasterId", mastername as "MasterName",
                   oldvalue as "OldValue", newvalue as "NewValue", operationvia as "OperationVia"
            from auditlog where logdate >= fromdate::date and logdate < todate::date + 1 order by logdate, id;
    else
        open result for
            select 'No changes were logged from ' || fromdate || ' to ' || todate as "Message";
    end if;
    return result;
end $$;

-- Market performance (control ids 579-585): a table of titles, then one table per title: the date of the
-- last invoice, sales and purchases by brand, sales by zone. Grouped columns are named Group_Column.
create function prmarketperformancereport(userid varchar, fromdate varchar, todate varchar)
returns setof refcursor language plpgsql as $$
declare
    titles refcursor := 'titles';
    lastinvoice refcursor := 'lastinvoice';
    brands refcursor := 'brands';
    zones refcursor := 'zones';
begin
    open titles for select t as "Title" from unnest(array['Max Invoice Date', 'Brand Wise Performance', 'Zone Wise Performance']) t;
    return next titles;
    open lastinvoice for
        select to_char(max(s.voucherdate), 'DD-Mon-YYYY') as "MaxInvoiceDate" from sales s
        where s.customerid in (select customerid from fnusercustomers(prmarketperformancereport.userid));
    return next lastinvoice;
    open brands for
        select b.brand as "Brand",
               round(coalesce(sum(b.salecases), 0), 2) as "Sales_Cases", round(coalesce(sum(b.salevalue), 0), 2) as "Sales_Value",
               round(coalesce(sum(b.purchasecases), 0), 2) as "Purchase_Cases", round(coalesce(sum(b.purchasevalue), 0), 2) as "Purchase_Value"
        from (select i.brand, s.salequantity / i.bottlepercase as salecases, s.salequantity * s.prst as salevalue,
                     0 as purchasecases, 0 as purchasevalue
              from sales s join vw_itemmaster i on i.id = s.itemid
              where s.customerid in (select customerid from fnusercustomers(prmarketperformancereport.userid))
                and s.voucherdate >= fromdate::date and s.voucherdate < todate::date + 1
              union all
              select i.brand, 0, 0, p.salequantity / i.bottlepercase, p.salequantity * p.prst
              from purchases p join vw_itemmaster i on i.id = p.itemid
              where p.distributorid in (select distributorid from fnuserdistributors(prmarketperformancereport.userid))
                and p.voucherdate >= fromdate::date and p.voucherdate < todate::date + 1) b
        group by b.brand order by b.brand;
    return next brands;
    open zones for
        select z.zone as "Zone", round(sum(s.salequantity / i.bottlepercase), 2) as "Sales_Cases",
               round(sum(s.salequantity * s.prst), 2) as "Sales_Value"
        from sales s join vw_itemmaster i on i.id = s.itemid join vw_customermaster c on c.id = s.customerid
        join vw_customerareatree z on z.areaid = c.areaid
        where s.customerid in (select customerid from fnusercustomers(prmarketperformancereport.userid))
          and s.voucherdate >= fromdate::date and s.voucherdate < todate::date + 1
        group by z.zone order by z.zone;
    return next zones;
end $$;

-- Daily sales update (control id 586): by brand, the day's and the month's sales
create function prdailysalesupdatereport(userid varchar, reportdate varchar)
returns table ("Brand" varchar, "Today_Cases" numeric, "Today_Value" numeric, "MTD_Cases" numeric, "MTD_Value" numeric)
language sql stable as $$
    select i.brand,
           round(sum(s.salequantity / i.bottlepercase) filter (where s.voucherdate::date = reportdate::date), 2),
           round(sum(s.salequantity * s.prst) filter (where s.voucherdate::date = reportdate::date), 2),
           round(sum(s.salequantity / i.bottlepercase), 2), round(sum(s.salequantity * s.prst), 2)
    from sales s join vw_itemmaster i on i.id = s.itemid
    where s.customerid in (select customerid from fnusercustomers(prdailysalesupdatereport.userid))
      and s.voucherdate >= date_trunc('month', reportdate::date) and s.voucherdate < reportdate::date + 1
    group by i.brand order by i.brand
$$;

-- Customer-wise sales (control id 587, a csv file)
create function prcustomerwisesales(userid varchar, fromdate varchar, todate varchar)
returns table ("Customer" varchar, "Item" varchar, "Cases" numeric, "Value" numeric) language sql stable as $$
    select c.name, i.name, round(sum(s.salequantity / i.bottlepercase), 2), round(sum(s.salequantity * s.prst), 2)
    from sales s join customermaster c on c.id = s.customerid join itemmaster i on i.id = s.itemid
    where s.customerid in (select customerid from fnusercustomers(prcustomerwisesales.userid))
      and s.voucherdate >= fromdate::date and s.voucherdate < todate::date + 1
    group by c.name, i.name order by c.name, i.name
$$;

-- Distributor quality check (control ids 589, 590): for each of the user's distributors and each of the
-- last N days (columns dd/mm/yyyy), the number of sales lines of that day, flagged _1 when there are
-- none and _0 otherwise
create function prdistributorqualitycheck(userid varchar, days int default 7) returns refcursor language plpgsql as $$
declare
    result refcursor := 'qualitycheck';
    columns text := '';
    d date;
begin
    for d in select generate_series(current_date - days + 1, current_date, interval '1 day')::date loop
        columns := columns || format(', (select count(*) from sales s where s.distributorid = dm.id and s.voucherdate::date = %L)
                                        || case when exists (select 1 from sales s where s.distributorid = dm.id and s.voucherdate::date = %L) then ''_0'' else ''_1'' end as %I',
                                     d, d, to_char(d, 'DD/MM/YYYY'));
    end loop;
    open result for execute
        'select row_number() over (order by dm.name)::int as "SRNO", dm.name as "Distributor"' || columns ||
        ' from distributormaster dm where dm.id in (select distributorid from fnuserdistributors($1)) order by dm.name'
        using userid;
    return result;
end $$;

-- SelSalix mini compliance (control id 591): each user's calls of a day; TOTALCALLTIME from the first
-- call's start to the last call's end
create function prselsalixminicompliancereport(userid varchar, reportdate varchar)
returns table ("Executive" varchar, "Date" text, "FirstCall" text, "LastCall" text, "Calls" int, "TOTALCALLTIME" text)
language sql stable as $$
    select u.name, to_char(reportdate::date, 'DD-Mon-YYYY'), to_char(min(c.starttime), 'HH24:MI:SS'), to_char(max(c.endtime), 'HH24:MI:SS'),
           count(*)::int, to_char(max(c.endtime) - min(c.starttime), 'HH24:MI:SS')
    from customercalls c join usermaster u on u.id = c.userid
    where c.userid in (select usercode from fngetuserchildren(prselsalixminicompliancereport.userid)) and c.starttime::date = reportdate::date
    group by u.name order by u.name
$$;

-- SelSalix mini attendance (control id 592): each user's in and out times per day, and the time spent in calls
create function prselsalixminiattendancereport(userid varchar, fromdate varchar, todate varchar)
returns table ("Executive" varchar, "Date" text, "InTime" text, "OutTime" text, "TOTALCALLTIME" text)
language sql stable as $$
    select u.name, to_char(a.attendancedate, 'DD-Mon-YYYY'), to_char(a.intime, 'HH24:MI:SS'), to_char(a.outtime, 'HH24:MI:SS'),
           to_char(coalesce((select sum(c.endtime - c.starttime) from customercalls c
                             where c.userid = a.userid and c.starttime::date = a.attendancedate), interval '0'), 'HH24:MI:SS')
    from attendance a join usermaster u on u.id = a.userid
    where a.userid in (select usercode from fngetuserchildren(prselsalixminiattendancereport.userid))
      and a.attendancedate between fromdate::date and todate::date
    order by u.name, a.attendancedate
$$;

-- The dashboards -----------------------------------------------------------------------------------

-- a user's sales of this month (to today) with zone, brand and item
create function fnusermonthsales(userid varchar)
returns table (zone varchar, brand varchar, item varchar, today numeric, cases numeric, salevalue numeric) language sql stable as $$
    select z.zone, i.brand, i.name, case when s.voucherdate::date = current_date then s.salequantity / i.bottlepercase else 0 end,
           s.salequantity / i.bottlepercase, s.salequantity * s.prst
    from sales s join vw_itemmaster i on i.id = s.itemid join vw_customermaster c on c.id = s.customerid
    join vw_customerareatree z on z.areaid = c.areaid
    where s.customerid in (select customerid from fnusercustomers(fnusermonthsales.userid))
      and s.voucherdate >= date_trunc('month', current_date) and s.voucherdate < current_date + 1
$$;

-- Current sales status (control id 509, format 6): a tree of zone, brand and item rows; a row of a level
-- has the columns of the levels above it empty
create function prcurrentsalesstatus(userid varchar)
returns table ("Zone" varchar, "Brand" varchar, "Item" varchar, "Today Cases" numeric, "MTD Cases" numeric, "MTD Value" numeric)
language sql stable as $$
    select case when grouping(s.brand) = 1 then s.zone else '' end,
           case when grouping(s.brand) = 0 and grouping(s.item) = 1 then s.brand else '' end,
           case when grouping(s.item) = 0 then s.item else '' end,
           round(sum(s.today), 2), round(sum(s.cases), 2), round(sum(s.salevalue), 2)
    from fnusermonthsales(prcurrentsalesstatus.userid) s
    group by grouping sets ((s.zone), (s.zone, s.brand), (s.zone, s.brand, s.item))
    order by s.zone, s.brand nulls first, s.item nulls first
$$;

-- the same tree for users named in setting DBOARDSPECIFIC (control id 537, format 9)
create function prcurrentsalesstatusspecific(userid varchar)
returns table ("Zone" varchar, "Brand" varchar, "Item" varchar, "Today Cases" numeric, "MTD Cases" numeric, "MTD Value" numeric)
language sql stable as $$
    select * from prcurrentsalesstatus(prcurrentsalesstatusspecific.userid)
$$;

-- Current sales status, flat (control id 537, format 9): the items of each brand, then the brand's
-- "<brand> TOTAL" row, and a GRANDTOTAL row at the end
create function prcurrentsalesstatusgeneric(userid varchar)
returns table ("Item" varchar, "Today Cases" numeric, "MTD Cases" numeric, "MTD Value" numeric)
language sql stable as $$
    select case when grouping(s.brand) = 1 then 'GRANDTOTAL' when grouping(s.item) = 1 then s.brand || ' TOTAL' else s.item end,
           round(sum(s.today), 2), round(sum(s.cases), 2), round(sum(s.salevalue), 2)
    from fnusermonthsales(prcurrentsalesstatusgeneric.userid) s
    group by grouping sets ((), (s.brand), (s.brand, s.item))
    order by grouping(s.brand), s.brand, grouping(s.item), s.item
$$;

-- MTD and YTD growth on last year (control id 517, format 8): zone rows with their distributors
-- under them. The year begins in the month of setting FIRSTMONTH.
create function prmtdytdgrowth(userid varchar, areaid varchar default '', division varchar default '')
returns table ("Zone" varchar, "Distributor" varchar, "MTD LY" numeric, "MTD TY" numeric, "MTD Growth %" numeric,
               "YTD LY" numeric, "YTD TY" numeric, "YTD Growth %" numeric)
language sql stable as $$
    with bounds as (
        select date_trunc('month', current_date)::date as mtd,
               make_date(extract(year from current_date)::int - case when extract(month from current_date) < f.m then 1 else 0 end, f.m, 1) as ytd
        from (select (select name from settings where id = 'FIRSTMONTH')::int as m) f
    ), lines as (
        select z.zone, d.name as distributor, s.salequantity / i.bottlepercase as cases, s.voucherdate::date as day
        from sales s join distributormaster d on d.id = s.distributorid join vw_itemmaster i on i.id = s.itemid
        join vw_customerareatree z on z.areaid = d.areaid
        where s.distributorid in (select distributorid from fnuserdistributors(prmtdytdgrowth.userid))
          and (coalesce(prmtdytdgrowth.areaid, '') = '' or d.areaid in (select areacode from fngetareachildren(prmtdytdgrowth.areaid)))
    ), totals as (
        select l.zone, l.distributor,
               sum(l.cases) filter (where l.day >= b.mtd - interval '1 year' and l.day <= current_date - interval '1 year') as mly,
               sum(l.cases) filter (where l.day >= b.mtd and l.day <= current_date) as mty,
               sum(l.cases) filter (where l.day >= b.ytd - interval '1 year' and l.day <= current_date - interval '1 year') as yly,
               sum(l.cases) filter (where l.day >= b.ytd and l.day <= current_date) as yty,
               grouping(l.distributor) as zonerow
        from lines l cross join bounds b
        group by grouping sets ((l.zone), (l.zone, l.distributor))
    )
    select case when t.zonerow = 1 then t.zone else '' end, coalesce(t.distributor, ''),
           round(coalesce(t.mly, 0), 2), round(coalesce(t.mty, 0), 2),
           case when coalesce(t.mly, 0) = 0 then null else round((coalesce(t.mty, 0) - t.mly) * 100 / t.mly, 2) end,
           round(coalesce(t.yly, 0), 2), round(coalesce(t.yty, 0), 2),
           case when coalesce(t.yly, 0) = 0 then null else round((coalesce(t.yty, 0) - t.yly) * 100 / t.yly, 2) end
    from totals t order by t.zone, t.zonerow desc, t.distributor
$$;

-- Distributor file upload status (control id 527, format 7): for each distributor and each of the last
-- N days up to fromDate (columns dd/mm/yyyy), 1 when sales lines of that day came in, else empty.
-- StateId and BranchId narrow the distributors (area under StateId, user's branch); the schema has no
-- distributor types or groups, so those two are taken and not used.
create function prdistributorfileuploadstatus(userid varchar, fromdate varchar default '', lastndays varchar default '7',
    stateid varchar default '', branchid varchar default '', distributortypeid varchar default '',
    distributorgroupid varchar default '', distributor varchar default '')
returns refcursor language plpgsql as $$
declare
    result refcursor := 'uploadstatus';
    lastday date := coalesce(nullif(trim(fromdate), '')::date, current_date);
    columns text := '';
    d date;
begin
    for d in select generate_series(lastday - coalesce(nullif(trim(lastndays), '')::int, 7) + 1, lastday, interval '1 day')::date loop
        columns := columns || format(', case when exists (select 1 from sales s where s.distributorid = dm.id and s.voucherdate::date = %L) then ''1'' end as %I',
                                     d, to_char(d, 'DD/MM/YYYY'));
    end loop;
    open result for execute
        'select row_number() over (order by dm.name)::int as "SRNO", coalesce(u.branchid, '''') as "Branch", dm.name as "Distributor", dm.erpcode as "Code"' || columns ||
        ' from distributormaster dm left join usermaster u on u.id = dm.userid
          where dm.id in (select distributorid from fnuserdistributors($1))
            and ($2 = '''' or dm.areaid in (select areacode from fngetareachildren($2)))
            and ($3 = '''' or u.branchid = $3)
            and ($4 = '''' or dm.id = $4 or dm.erpcode = $4)
          order by dm.name'
        using userid, coalesce(stateid, ''), coalesce(branchid, ''), coalesce(distributor, '');
    return result;
end $$;
