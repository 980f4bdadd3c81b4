-- The report procedures that the sample favourites of control ids 579-592 run (their criteria are
-- "exec <procedure> <args>"; no code names them), with the field force's tables that only they read and
-- their rows. Loaded after sample.sql, whose users, customers and sales they report:
--   psql -h 127.0.0.1 -p 55432 -U postgres -d solberio -f tests/CallaTo.Tests/Data/sample.sql \
--        -f tests/CallaTo.Tests/Data/sample_reports.sql
set search_path = dbo, public;

-- the field force (SelSalix mini): attendance and customer calls of each user
create table attendance (
    userid varchar(15) not null,
    attendancedate date not null,
    intime timestamp,
    outtime timestamp,
    primary key (userid, attendancedate)
);

create table customercalls (
    userid varchar(15) not null,
    customerid varchar(15) not null,
    starttime timestamp not null,
    endtime timestamp not null
);

insert into attendance (userid, attendancedate, intime, outtime) values
    ('SM01', current_date, current_date + time '09:00', current_date + time '18:30'),
    ('SM02', current_date, current_date + time '09:30', current_date + time '17:00');

insert into customercalls (userid, customerid, starttime, endtime) values
    ('SM01', 'C001', current_date + time '10:00', current_date + time '10:45'),
    ('SM01', 'C004', current_date + time '12:00', current_date + time '12:30'),
    ('SM02', 'C002', current_date + time '11:00', current_date + time '11:20');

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
