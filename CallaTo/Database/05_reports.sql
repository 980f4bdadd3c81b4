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

-- the first days of this month and of this year (the year begins in the month of setting FIRSTMONTH)
create function fnmtdytd() returns table (mtd date, ytd date) language sql stable as $$
    select date_trunc('month', current_date)::date,
           make_date(extract(year from current_date)::int - case when extract(month from current_date) < f.m then 1 else 0 end, f.m, 1)
    from (select (select name from settings where id = 'FIRSTMONTH')::int as m) f
$$;

-- MTD and YTD growth on last year (control id 517, format 8): zone rows with their distributors
-- under them. The year begins in the month of setting FIRSTMONTH.
create function prmtdytdgrowth(userid varchar, areaid varchar default '', division varchar default '')
returns table ("Zone" varchar, "Distributor" varchar, "MTD LY" numeric, "MTD TY" numeric, "MTD Growth %" numeric,
               "YTD LY" numeric, "YTD TY" numeric, "YTD Growth %" numeric)
language sql stable as $$
    with bounds as (select * from fnmtdytd()), lines as (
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

-- The report dispatcher's procedures (TestMailImport.CallStoredProcedure) -------------------------

-- Distributor status (control id 506): each of the user's distributors with the dates of its last
-- invoice and stock; Updated when invoices of the last 3 days came in
create function prdistributorstatus(userid varchar)
returns table ("SL" int, "Distributor" varchar, "Code" varchar, "Last Invoice" text, "Last Stock" text,
               "Days Since Invoice" int, "Status" text)
language sql stable as $$
    select (row_number() over (order by d.name))::int, d.name, d.erpcode,
           to_char(s.lastinvoice, 'DD-Mon-YYYY'), to_char(k.laststock, 'DD-Mon-YYYY'), current_date - s.lastinvoice::date,
           case when s.lastinvoice >= current_date - 2 then 'Updated' else 'Not Updated' end
    from distributormaster d
    left join lateral (select max(voucherdate) as lastinvoice from sales where distributorid = d.id) s on true
    left join lateral (select max(stockdate) as laststock from stock where distributorid = d.id) k on true
    where d.id in (select distributorid from fnuserdistributors(prdistributorstatus.userid))
    order by d.name
$$;

-- MTD report (control id 507): each distributor's sales of this month to date against the same days of
-- last month, and a GRANDTOTAL row
create function prmtdreport(userid varchar)
returns table ("SL" text, "Distributor" varchar, "MTD Cases" numeric, "MTD Value" numeric, "LMTD Cases" numeric, "Growth %" numeric)
language sql stable as $$
    with lines as (
        select d.name as distributor, s.salequantity / i.bottlepercase as cases, s.salequantity * s.prst as salevalue,
               s.voucherdate >= date_trunc('month', current_date) as mtd
        from sales s join distributormaster d on d.id = s.distributorid join itemmaster i on i.id = s.itemid
        where s.distributorid in (select distributorid from fnuserdistributors(prmtdreport.userid))
          and s.voucherdate >= date_trunc('month', current_date) - interval '1 month' and s.voucherdate < current_date + 1
          and (s.voucherdate >= date_trunc('month', current_date) or s.voucherdate < current_date - interval '1 month' + interval '1 day')
    ), totals as (
        select coalesce(l.distributor, 'GRANDTOTAL') as distributor, grouping(l.distributor) as total,
               sum(l.cases) filter (where l.mtd) as mtdcases, sum(l.salevalue) filter (where l.mtd) as mtdvalue,
               sum(l.cases) filter (where not l.mtd) as lmtdcases
        from lines l group by rollup (l.distributor)
    )
    select case when t.total = 1 then '' else (row_number() over (order by t.total, t.distributor))::text end, t.distributor,
           round(coalesce(t.mtdcases, 0), 2), round(coalesce(t.mtdvalue, 0), 2), round(coalesce(t.lmtdcases, 0), 2),
           case when coalesce(t.lmtdcases, 0) = 0 then null else round((coalesce(t.mtdcases, 0) - t.lmtdcases) * 100 / t.lmtdcases, 2) end
    from totals t order by t.total, t.distributor
$$;

-- the user's customers and this month's sales lines, for the availability reports; the where clause
-- of the caller (text such as "and CustomerId in ('C001')") narrows the customers
create function fnbrandavailability(userid varchar, itemtype varchar, whereclause varchar)
returns table ("SL" text, "Brand" varchar, "Outlets" bigint, "Billed Outlets" bigint, "Availability %" numeric)
language plpgsql stable as $$
begin
    return query execute format(
        'with outlets as (select c.id as customerid from vw_customermaster c
                          where c.id in (select customerid from fnusercustomers($1)) %s),
              billed as (select distinct i.brand, s.customerid from sales s join vw_itemmaster i on i.id = s.itemid
                         where s.customerid in (select customerid from outlets)
                           and s.voucherdate >= date_trunc(''month'', current_date)
                           and ($2 = '''' or i.itemtypeid = $2))
         select (row_number() over (order by b.brand))::text, b.brand::varchar, (select count(*) from outlets),
                count(*), round(count(*) * 100.0 / greatest((select count(*) from outlets), 1), 2)
         from billed b group by b.brand order by b.brand',
        replace(coalesce(whereclause, ''), 'CustomerId', 'c.id'))
    using userid, coalesce(itemtype, '');
end $$;

-- Brand-wise availability (control id 510): of the user's outlets, how many bought each brand this month
create function prbrandwiseavailability(userid varchar, division varchar default '', whereclause varchar default '')
returns table ("SL" text, "Brand" varchar, "Outlets" bigint, "Billed Outlets" bigint, "Availability %" numeric)
language sql stable as $$
    select * from fnbrandavailability(prbrandwiseavailability.userid, prbrandwiseavailability.division, prbrandwiseavailability.whereclause)
$$;

-- Area jumping (control id 511): sales of the user's distributors to customers outside the distributor's
-- area, this month up to FromDate: the lines, and a summary by distributor
create function prareajumping(userid varchar, division varchar default '', fromdate varchar default '')
returns setof refcursor language plpgsql as $$
declare
    lines refcursor := 'areajumping';
    summary refcursor := 'areajumpingsummary';
    upto date := coalesce(nullif(trim(fromdate), '')::date, current_date);
begin
    create temp table jumps on commit drop as
        select d.name as distributor, (select s2.name from subgroupmaster s2 where s2.id = d.areaid) as distributorarea,
               c.name as customer, c.area as customerarea, s.salequantity / i.bottlepercase as cases
        from sales s join distributormaster d on d.id = s.distributorid join vw_customermaster c on c.id = s.customerid
        join vw_itemmaster i on i.id = s.itemid
        where s.distributorid in (select distributorid from fnuserdistributors(prareajumping.userid))
          and s.voucherdate >= date_trunc('month', upto) and s.voucherdate < upto + 1
          and (coalesce(division, '') = '' or i.itemtypeid = division)
          and c.areaid not in (select areacode from fngetareachildren(d.areaid));
    open lines for select distributor as "Distributor", distributorarea as "Distributor Area", customer as "Customer",
                          customerarea as "Customer Area", round(sum(cases), 2) as "Cases"
                   from jumps group by 1, 2, 3, 4 order by 1, 3;
    return next lines;
    open summary for select distributor as "Distributor", count(distinct customer) as "Customers", round(sum(cases), 2) as "Cases"
                     from jumps group by 1 order by 1;
    return next summary;
end $$;

-- Scheme clubbing (control id 512): sales lines with free goods, within the where clause of the caller
-- (T-SQL text on voucherdate, CustomerId, ItemId with "double-quoted" dates)
create function prschemeclubbing(userid varchar, itemtype varchar default '', whereclause varchar default '')
returns table ("SL" text, "Customer" varchar, "Item" varchar, "Quantity" numeric, "Free" numeric, "Free %" numeric)
language plpgsql stable as $$
declare
    clause text := replace(coalesce(whereclause, ''), '"', '''');
begin
    if trim(clause) <> '' and lower(trim(clause)) not like 'and %' then clause := 'and ' || clause; end if;
    return query execute format(
        'select (row_number() over (order by c.name, i.name))::text, c.name, i.name, sum(s.salequantity), sum(s.freequantity),
                round(sum(s.freequantity) * 100 / nullif(sum(s.salequantity), 0), 2)
         from (select distributorid, vouchernumber, voucherdate, customerid as CustomerId, itemid as ItemId, salequantity, freequantity
               from sales) s
         join customermaster c on c.id = s.CustomerId join vw_itemmaster i on i.id = s.ItemId
         where s.CustomerId in (select customerid from fnusercustomers($1)) and s.freequantity > 0
           and ($2 = '''' or i.itemtypeid = $2) %s
         group by c.name, i.name order by c.name, i.name', clause)
    using userid, coalesce(itemtype, '');
end $$;

-- Target against achievement (control id 513): each executive's brand targets of the month against the
-- sales of their customers up to MTDDate
create function prtargetvsachivement(userid varchar, division varchar default '', mtddate varchar default '')
returns table ("SL" text, "Executive" varchar, "Brand" varchar, "Target Cases" numeric, "Achieved Cases" numeric, "Achievement %" numeric)
language sql stable as $$
    with upto as (select coalesce(nullif(trim(prtargetvsachivement.mtddate), '')::date, current_date) as d),
    achieved as (
        select cds.userid, i.brandid, sum(s.salequantity / i.bottlepercase) as cases
        from sales s join vw_itemmaster i on i.id = s.itemid join customerdivisionsalesman cds on cds.customerid = s.customerid
        cross join upto
        where s.voucherdate >= date_trunc('month', upto.d) and s.voucherdate < upto.d + 1
          and (coalesce(prtargetvsachivement.division, '') = '' or i.itemtypeid = prtargetvsachivement.division)
        group by cds.userid, i.brandid)
    select (row_number() over (order by u.name, b.name))::text, u.name, b.name, t.targetcases, round(coalesce(a.cases, 0), 2),
           round(coalesce(a.cases, 0) * 100 / nullif(t.targetcases, 0), 2)
    from targets t cross join upto join usermaster u on u.id = t.userid join subgroupmaster b on b.id = t.brandid
    left join achieved a on a.userid = t.userid and a.brandid = t.brandid
    where t.targetmonth = date_trunc('month', upto.d) and t.userid in (select usercode from fngetuserchildren(prtargetvsachivement.userid))
    order by u.name, b.name
$$;

-- Launch tracking (control ids 515, 516): for each executive, the outlets that bought the brand (items)
-- in the initial period, those of them that bought again in it, and those that bought again in each of the
-- following months (at most 3). Each period gives three columns, named as the renderers read them
-- (Export_Master_ExcelKFUTracking and ...Para, which head each column with its text after the last '_'):
-- INI_<month>_<month>_Outlets, INI_<month>_<month>_Cases, INI_TOTAL; REP_Outlets, REP_Cases, REP_TOTAL;
-- REPT<month>_<year>_Outlets, _Cases, _TOTAL: the outlets, their cases in the period and the outlets that they
-- are counted from (the executive's universe, then the initial outlets). The where clause of the caller
-- (text such as "and CustomerId in ('C001')") narrows the outlets; rowgroup and orderby name the columns
-- (Zone, Executive, Universe) by which the rows stand together and are ordered.
create function sp_kfultratracking_parameterised(userid varchar, brand varchar default '', items varchar default '',
    rowgroup varchar default '', orderby varchar default '', initialfromdate varchar default '', initialtodate varchar default '',
    noofmonths int default 3, whereclause varchar default '')
returns refcursor language plpgsql as $$
declare
    result refcursor := 'tracking';
    fromdate date := coalesce(nullif(trim(initialfromdate), '')::date, date_trunc('month', current_date)::date);
    todate date := coalesce(nullif(trim(initialtodate), '')::date, current_date);
    itemlist text[] := string_to_array(nullif(replace(replace(coalesce(items, ''), '''', ''), ' ', ''), ''), ',');
    prefix text := format('INI_%s_%s_', extract(month from fromdate), extract(month from todate));
    repeated text := ', (select count(distinct t.customerid) from tracked t join initial i using (userid, customerid) where t.userid = u.id and %1$s) as %2$I'
        || ', (select round(coalesce(sum(t.cases), 0), 2) from tracked t join initial i using (userid, customerid) where t.userid = u.id and %1$s) as %3$I'
        || ', (select count(*) from initial i where i.userid = u.id) as %4$I';
    columns text;
    orders text;
    month date;
    m int;
begin
    execute format('create temp table outlets on commit drop as select c.userid, c.customerid from customerdivisionsalesman c where true %s',
        replace(coalesce(whereclause, ''), 'CustomerId', 'c.customerid'));
    create temp table tracked on commit drop as
        select o.userid, s.customerid, s.voucherdate::date as day, s.salequantity / i.bottlepercase as cases
        from sales s join vw_itemmaster i on i.id = s.itemid join outlets o on o.customerid = s.customerid
        where o.userid in (select usercode from fngetuserchildren(sp_kfultratracking_parameterised.userid))
          and (coalesce(sp_kfultratracking_parameterised.brand, '') = '' or i.brandid = sp_kfultratracking_parameterised.brand
               or i.brand = sp_kfultratracking_parameterised.brand)
          and (itemlist is null or i.id = any(itemlist));
    create temp table initial on commit drop as
        select t.userid, t.customerid, min(t.day) as firstday from tracked t where t.day between fromdate and todate group by 1, 2;
    columns := format(', (select count(*) from initial i where i.userid = u.id) as %I', prefix || 'Outlets')
        || format(', (select round(coalesce(sum(t.cases), 0), 2) from tracked t where t.userid = u.id and t.day between %L and %L) as %I',
                  fromdate, todate, prefix || 'Cases')
        || ', (select count(*) from outlets o where o.userid = u.id) as "INI_TOTAL"'
        || format(repeated, format('t.day > i.firstday and t.day <= %L', todate), 'REP_Outlets', 'REP_Cases', 'REP_TOTAL');
    for m in 1 .. least(greatest(coalesce(noofmonths, 3), 0), 3) loop
        month := date_trunc('month', todate) + make_interval(months => m);
        prefix := format('REPT%s_%s_', extract(month from month), extract(year from month));
        columns := columns || format(repeated, format('t.day >= %L and t.day < %L', month, month + interval '1 month'),
            prefix || 'Outlets', prefix || 'Cases', prefix || 'TOTAL');
    end loop;
    select string_agg(format('%I', initcap(trim(x))), ', ') || ', ' into orders
    from unnest(string_to_array(concat_ws(',', rowgroup, orderby), ',')) x where trim(x) <> '';
    orders := coalesce(orders, '') || '"Executive"';
    open result for execute
        'select (row_number() over (order by ' || orders || '))::int as "SL", r.* from (
         select coalesce((select z.zone from vw_customerareatree z where z.areaid = u.areaid), '''') as "Zone",
                u.name as "Executive", (select count(*) from outlets o where o.userid = u.id) as "Universe", $3 as "Brand"'
        || columns ||
        ' from usermaster u where u.id in (select userid from outlets)
            and u.id in (select usercode from fngetuserchildren($4))) r order by ' || orders
        using fromdate, todate, coalesce(brand, ''), userid;
    return result;
end $$;

create function sp_kfultratracking(userid varchar, whereclause varchar default '') returns refcursor language sql as $$
    select sp_kfultratracking_parameterised(sp_kfultratracking.userid, whereclause => sp_kfultratracking.whereclause)
$$;

-- TSM MTD/YTD growth (control id 517, with a favourite of control 520): the same growth by the
-- executives (users) under the user
create function prtsmmtdytdgrowth(userid varchar, areaid varchar default '', division varchar default '')
returns table ("Executive" varchar, "Customer" varchar, "MTD LY" numeric, "MTD TY" numeric, "YTD LY" numeric, "YTD TY" numeric)
language sql stable as $$
    with bounds as (select * from fnmtdytd()), lines as (
        select u.name as executive, c.name as customer, s.salequantity / i.bottlepercase as cases, s.voucherdate::date as day
        from sales s join customerdivisionsalesman cds on cds.customerid = s.customerid join usermaster u on u.id = cds.userid
        join customermaster c on c.id = s.customerid join vw_itemmaster i on i.id = s.itemid
        where cds.userid in (select usercode from fngetuserchildren(prtsmmtdytdgrowth.userid))
    )
    select case when grouping(l.customer) = 1 then l.executive else '' end, coalesce(l.customer, ''),
           round(coalesce(sum(l.cases) filter (where l.day >= b.mtd - interval '1 year' and l.day <= current_date - interval '1 year'), 0), 2),
           round(coalesce(sum(l.cases) filter (where l.day >= b.mtd and l.day <= current_date), 0), 2),
           round(coalesce(sum(l.cases) filter (where l.day >= b.ytd - interval '1 year' and l.day <= current_date - interval '1 year'), 0), 2),
           round(coalesce(sum(l.cases) filter (where l.day >= b.ytd and l.day <= current_date), 0), 2)
    from lines l cross join bounds b
    group by grouping sets ((l.executive), (l.executive, l.customer))
    order by l.executive, grouping(l.customer) desc, l.customer
$$;

-- Product launching (control id 519): each executive of a branch, the launched brand's and main SKU's
-- sales between two dates, the outlets billed against the universe, and whether the KFU percent of
-- outlets was reached (the flag)
create function sp_talnerexlaunchingflagexesummary(userid varchar, benchmarkbrand varchar default '', brandname varchar default '',
    mainsku varchar default '', mainskuname varchar default '', ytdsku varchar default '', ytdskuname varchar default '',
    kfuprecent int default 0, fromdate varchar default '', todate varchar default '', branchid varchar default '',
    mainbrandname varchar default '', targetfromdate varchar default '', targettodate varchar default '', report int default 1)
returns table ("SL" int, "Branch" varchar, "Executive" varchar, "Universe" bigint, "Billed Outlets" bigint, "Billed %" numeric,
               "Brand Cases" numeric, "Main SKU Cases" numeric, "Target Cases" numeric, "Flag" text)
language sql stable as $$
    with lines as (
        select cds.userid, s.customerid, s.itemid, s.salequantity / i.bottlepercase as cases, i.brandid
        from sales s join vw_itemmaster i on i.id = s.itemid join customerdivisionsalesman cds on cds.customerid = s.customerid
        where s.voucherdate >= nullif(trim(sp_talnerexlaunchingflagexesummary.fromdate), '')::date
          and s.voucherdate < nullif(trim(sp_talnerexlaunchingflagexesummary.todate), '')::date + 1
          and (i.brandid = sp_talnerexlaunchingflagexesummary.brandname or i.brand = sp_talnerexlaunchingflagexesummary.brandname)
    ), executives as (
        select u.id, u.name, u.branchid, (select count(*) from customerdivisionsalesman c where c.userid = u.id) as universe
        from usermaster u
        where u.id in (select usercode from fngetuserchildren(sp_talnerexlaunchingflagexesummary.userid))
          and u.id in (select userid from customerdivisionsalesman)
          and (coalesce(sp_talnerexlaunchingflagexesummary.branchid, '') = '' or u.branchid = sp_talnerexlaunchingflagexesummary.branchid)
    )
    select (row_number() over (order by e.name))::int, e.branchid, e.name, e.universe,
           (select count(distinct l.customerid) from lines l where l.userid = e.id),
           round((select count(distinct l.customerid) from lines l where l.userid = e.id) * 100.0 / greatest(e.universe, 1), 2),
           round(coalesce((select sum(l.cases) from lines l where l.userid = e.id), 0), 2),
           round(coalesce((select sum(l.cases) from lines l where l.userid = e.id and l.itemid = sp_talnerexlaunchingflagexesummary.mainsku), 0), 2),
           coalesce((select sum(t.targetcases) from targets t where t.userid = e.id
                       and (t.brandid = sp_talnerexlaunchingflagexesummary.brandname)
                       and t.targetmonth between date_trunc('month', nullif(trim(sp_talnerexlaunchingflagexesummary.targetfromdate), '')::date)
                                             and nullif(trim(sp_talnerexlaunchingflagexesummary.targettodate), '')::date), 0),
           case when (select count(distinct l.customerid) from lines l where l.userid = e.id) * 100.0 / greatest(e.universe, 1)
                     >= coalesce(sp_talnerexlaunchingflagexesummary.kfuprecent, 0) then 'Y' else 'N' end
    from executives e order by e.name
$$;

-- Re-order level (control id 529): a distributor's stock on a date against its average daily sales of
-- the last 30 days times the stock norm (days); UOM C shows cases, else bottles
create function prdistreorderlevelreport(userid varchar, distributorid varchar default '', asondate varchar default '',
    stocknorm varchar default '', struom varchar default '')
returns table ("SL" text, "Item" varchar, "Stock" numeric, "Average Daily Sales" numeric, "Norm Stock" numeric, "Re-Order Quantity" numeric)
language sql stable as $$
    with onday as (select coalesce(nullif(trim(prdistreorderlevelreport.asondate), '')::date, current_date) as d),
    items as (
        select i.id, i.name, i.bottlepercase,
               coalesce((select k.quantity from stock k cross join onday where k.distributorid = prdistreorderlevelreport.distributorid
                           and k.itemid = i.id and k.stockdate <= onday.d order by k.stockdate desc limit 1), 0) as stock,
               coalesce((select sum(s.salequantity) from sales s cross join onday where s.distributorid = prdistreorderlevelreport.distributorid
                           and s.itemid = i.id and s.voucherdate > onday.d - 30 and s.voucherdate < onday.d + 1), 0) / 30 as daily
        from itemmaster i
        where prdistreorderlevelreport.distributorid in (select distributorid from fnuserdistributors(prdistreorderlevelreport.userid))),
    scaled as (
        select name, case when upper(trim(prdistreorderlevelreport.struom)) = 'C' then bottlepercase else 1 end as per, stock, daily,
               daily * coalesce(nullif(trim(prdistreorderlevelreport.stocknorm), '')::numeric, 0) as norm
        from items)
    select (row_number() over (order by name))::text, name, round(stock / per, 2), round(daily / per, 2), round(norm / per, 2),
           round(greatest(norm - stock, 0) / per, 2)
    from scaled order by name
$$;

-- New parties (control id 538): customers whose first invoice is of this month
create function prnewparty()
returns table ("SL" text, "Customer" varchar, "Area" varchar, "First Invoice" text)
language sql stable as $$
    select (row_number() over (order by c.name))::text, c.name, c.area, to_char(f.first, 'DD-Mon-YYYY')
    from vw_customermaster c join (select customerid, min(voucherdate) as first from sales group by customerid) f on f.customerid = c.id
    where f.first >= date_trunc('month', current_date)
    order by c.name
$$;

-- Closed parties (control id 539): the user's customers that bought before but not in the last 30 days
create function prclosedparty(userid varchar)
returns table ("SL" text, "Customer" varchar, "Area" varchar, "Last Invoice" text)
language sql stable as $$
    select (row_number() over (order by c.name))::text, c.name, c.area, to_char(l.last, 'DD-Mon-YYYY')
    from vw_customermaster c join (select customerid, max(voucherdate) as last from sales group by customerid) l on l.customerid = c.id
    where c.id in (select customerid from fnusercustomers(prclosedparty.userid)) and l.last < current_date - 30
    order by c.name
$$;

-- Unbilled outlets (control id 544): the user's customers without an invoice in a month, within a
-- granularity (AREA: the area and those under it, ZONE likewise, USER: the user's and below; else all)
create function prunbilledoutletreport(userid varchar, month varchar default '', year varchar default '',
    granularity varchar default '', granularityid varchar default '')
returns table ("SL" text, "Customer" varchar, "Area" varchar, "Customer Class" varchar, "Last Invoice" text)
language sql stable as $$
    with period as (
        select make_date(coalesce(nullif(trim(prunbilledoutletreport.year), '')::int, extract(year from current_date)::int),
                         coalesce(nullif(trim(prunbilledoutletreport.month), '')::int, extract(month from current_date)::int), 1) as first
    )
    select (row_number() over (order by c.name))::text, c.name, c.area, c.customerclass,
           to_char((select max(s.voucherdate) from sales s where s.customerid = c.id), 'DD-Mon-YYYY')
    from vw_customermaster c cross join period p
    where c.id in (select customerid from fnusercustomers(prunbilledoutletreport.userid))
      and (upper(coalesce(prunbilledoutletreport.granularity, '')) not in ('AREA', 'ZONE', 'USER')
           or (upper(prunbilledoutletreport.granularity) in ('AREA', 'ZONE') and c.areaid in (select areacode from fngetareachildren(prunbilledoutletreport.granularityid)))
           or (upper(prunbilledoutletreport.granularity) = 'USER' and c.id in (select customerid from fnusercustomers(prunbilledoutletreport.granularityid))))
      and not exists (select 1 from sales s where s.customerid = c.id and s.voucherdate >= p.first and s.voucherdate < p.first + interval '1 month')
    order by c.name
$$;

-- Customer area jumping (control id 546): customers of an area (and below) who bought from distributors
-- of other areas between two dates, optionally of one distributor and one item type; UOM C cases, else bottles
create function prcustomerareajumpingreport(userid varchar, areaid varchar default '', distributorid varchar default '',
    itemclassification varchar default '', fromdate varchar default '', todate varchar default '', uomvalue varchar default '')
returns table ("SL" text, "Customer" varchar, "Customer Area" varchar, "Distributor" varchar, "Distributor Area" varchar, "Quantity" numeric)
language sql stable as $$
    select (row_number() over (order by c.name, d.name))::text, c.name, c.area, d.name, (select a.name from subgroupmaster a where a.id = d.areaid),
           round(sum(s.salequantity / case when upper(trim(prcustomerareajumpingreport.uomvalue)) = 'C' then i.bottlepercase else 1 end), 2)
    from sales s join vw_customermaster c on c.id = s.customerid join distributormaster d on d.id = s.distributorid
    join vw_itemmaster i on i.id = s.itemid
    where c.id in (select customerid from fnusercustomers(prcustomerareajumpingreport.userid))
      and (coalesce(prcustomerareajumpingreport.areaid, '') = '' or c.areaid in (select areacode from fngetareachildren(prcustomerareajumpingreport.areaid)))
      and (coalesce(prcustomerareajumpingreport.distributorid, '') = '' or d.id = prcustomerareajumpingreport.distributorid)
      and (coalesce(prcustomerareajumpingreport.itemclassification, '') = '' or i.itemtypeid = prcustomerareajumpingreport.itemclassification)
      and s.voucherdate >= coalesce(nullif(trim(prcustomerareajumpingreport.fromdate), '')::date, date_trunc('month', current_date))
      and s.voucherdate < coalesce(nullif(trim(prcustomerareajumpingreport.todate), '')::date, current_date) + 1
      and c.areaid not in (select areacode from fngetareachildren(d.areaid))
    group by c.name, c.area, d.name, d.areaid
    order by c.name, d.name
$$;
