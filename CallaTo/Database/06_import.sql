-- 06: the distributor file import (CallaTo.FileImport, CallaTo.FileAddToDB): the file settings of each
-- distributor, the imported lines that wait for their links (the unlinked tables), the distributors'
-- own customer and item masters, the procedures that import the files' lines, the links of the
-- distributors' codes to the company's masters and the posting of linked lines, the template import
-- and the review of item names.
-- A distributor sends its files as SOLB_<erpcode>_SALE|PURCHASE|ADJUSTMENT|RETAILER|PRODUCT (new style)
-- or as IN|DN|OT|AD|PR<two-character code> (old style, the code padded with '0' to the distributor id).

-- file types: NAME 'CSV' = lines of quoted fields ("a","b",...), anything else fixed-width lines;
-- controlid is the same answer in the form that ConvertDataTableToStringAndInsertEntry reads (TXT, CSV)
create table filetypemaster (
    id varchar(15) primary key,
    name varchar(50) not null,
    controlid varchar(50) not null default ''
);

-- a distributor's files: their type, the .NET format of their dates, and whether it sends differential
-- files (with the cut-off date before which its lines are not sent again)
create table distributorfiletypesettings (
    distributorid varchar(15) primary key,
    filetype varchar(15) not null,
    dateformat varchar(30) not null default 'dd/MM/yyyy',
    isdifferentialimport boolean not null default false,
    diffcutoffdate timestamp
);

-- the lines of the distributors' files, as imported, until their customer (vendorcode; for purchases
-- the supplier) and item (productcode) codes are linked and they are posted to sales, purchases,
-- othertransaction. The bulk import fills the columns by position, the first ten from the file.
create table unlinkedsales (
    distributorid varchar(15) not null,
    vouchernumber varchar(30) not null,
    voucherdate timestamp not null,
    vendorcode varchar(30) not null default '',
    productcode varchar(30) not null default '',
    salequantity numeric(18, 4) not null default 0,
    freequantity numeric(18, 4) not null default 0,
    chalannumber varchar(30) not null default '',
    chalandate timestamp,
    packing numeric(10, 2) not null default 0,
    prst numeric(18, 2) not null default 0,
    expirydate timestamp,
    lasteditdate timestamp,
    pricelistid varchar(15) not null default '0',
    rate numeric(18, 2) not null default 0,
    value numeric(18, 2) not null default 0
);

create table unlinkedpurchases (like unlinkedsales including defaults);

create table unlinkedothertransaction (like unlinkedsales including defaults);

-- the lines of a distributor's previous old-style file that its new one lacks (ImportINFile, differential)
create table unlinkedsales_del (like unlinkedsales including defaults);

create table unlinkedpurchases_del (like unlinkedsales including defaults);

create table unlinkedothertransaction_del (like unlinkedsales including defaults);

-- the period that a distributor's last file of a type covered (its lines of that period are replaced),
-- and whether that file was imported to its end
create table distributordeleteperiod (
    distributorid varchar(15) not null,
    mindate timestamp not null,
    maxdate timestamp not null,
    filetype varchar(20) not null,
    isfilecomplete boolean not null default false
);

-- the MD5 of each sale file and its period, by import day (written through the Jet/ACE text driver only)
create table filewisehashcode (
    filename varchar(200) not null,
    hashcode varchar(50) not null,
    distributorid varchar(15) not null,
    lastimportdate timestamp not null,
    mindate timestamp,
    maxdate timestamp
);

-- the distributors' own customers (RETAILER, AD files) and items (PRODUCT, PR files), by their codes
create table distributorscustomermaster (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null default '',
    licencetype varchar(50) not null default '',
    licencenumber varchar(50) not null default '',
    pincode varchar(10) not null default '',
    address varchar(500) not null default '',
    primary key (distributorid, code)
);

-- the customers of a distributor's previous AD file that its new one lacks (ImportINFile, differential)
create table distributorscustomermaster_del (like distributorscustomermaster including defaults);

create table distributorsitemmaster (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null default '',
    bottlepercase numeric(10, 2) not null default 0,
    primary key (distributorid, code)
);

-- the links of a distributor's codes to the company's masters: its customers' codes (customerlink) and
-- suppliers' codes (supplierlink) to customermaster ids, its items' codes to itemmaster ids (targetid)
create table customerlink (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null default '',
    targetid varchar(15) not null,
    primary key (distributorid, code)
);

create table supplierlink (like customerlink including all);

create table itemlink (like customerlink including all);

-- the bulk import's RETAILER and PRODUCT rows (filled by position), merged into the masters above by
-- SP_CustomerLinkDiff and SP_ItemLinkDiff
create table distributorscustomermaster_bulkinsert (
    like distributorscustomermaster including defaults,
    insertdate timestamp not null
);

create table distributorsitemmaster_bulkinsert (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null default '',
    bpc numeric(10, 2) not null default 0,
    status varchar(5) not null default '1',
    insertdate timestamp not null
);

-- a distributor's item whose name in its PRODUCT/PR file differs from its name in the master: kept
-- here for review (FileImport.DisplayItem, Update)
create table temppr (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null,
    primary key (distributorid, code)
);

-- the unlinked table and the posted table of a file type (new or old style)
create function fnimporttables(filetype varchar, out unlinked text, out posted text) language sql immutable as $$
    select case when upper(filetype) in ('SALE', 'IN') then 'unlinkedsales'
                when upper(filetype) in ('PURCHASE', 'DN') then 'unlinkedpurchases'
                when upper(filetype) in ('ADJUSTMENT', 'OT') then 'unlinkedothertransaction' end,
           case when upper(filetype) in ('SALE', 'IN') then 'sales'
                when upper(filetype) in ('PURCHASE', 'DN') then 'purchases'
                when upper(filetype) in ('ADJUSTMENT', 'OT') then 'othertransaction' end
$$;

-- the fields of one line of a distributor's file: a comma list when its file type is CSV (the caller
-- has taken the quotes away), else fixed-width fields of these widths, without their padding
create function fnimportfields(line text, distributorid varchar, widths int[]) returns text[] language plpgsql stable as $$
declare
    fields text[] := '{}';
    at int := 1;
    w int;
begin
    if exists (select 1 from distributorfiletypesettings s join filetypemaster t on t.id = s.filetype
               where s.distributorid = fnimportfields.distributorid and upper(t.name) = 'CSV') then
        return string_to_array(line, ',');
    end if;
    foreach w in array widths loop
        fields := fields || btrim(substr(line, at, w));
        at := at + w;
    end loop;
    return fields;
end $$;

-- a date of a distributor's file in its date format (a .NET format; dd/MM/yyyy when it has none)
create function fnimportdate(value text, distributorid varchar) returns timestamp language sql stable as $$
    select case when btrim(coalesce(value, '')) in ('', '0') or btrim(value) ~ '^[ /:-]*$' then null
                else to_timestamp(btrim(value), replace(replace(replace(replace(replace(replace(
                         coalesce((select s.dateformat from distributorfiletypesettings s
                                   where s.distributorid = fnimportdate.distributorid), 'dd/MM/yyyy'),
                         'yyyy', 'YYYY'), 'MMM', 'Mon'), 'dd', 'DD'), 'HH', 'HH24'), 'mm', 'MI'), 'ss', 'SS'))::timestamp end
$$;

-- one line of a SALE, PURCHASE, ADJUSTMENT (IN, DN, OT) file into the unlinked lines: voucher number,
-- voucher date, customer (supplier) code, item code, quantity, free quantity, chalan (bill) number,
-- chalan date, packing, rate; the fixed-width purchase line has a 15-character bill number. Blank lines
-- are passed over.
create function fnimportline(line text, distributorid varchar, filetype varchar) returns void language plpgsql as $$
declare
    f text[];
begin
    if btrim(coalesce(line, '')) = '' then
        return;
    end if;
    f := fnimportfields(line, distributorid,
                        case when upper(filetype) in ('PURCHASE', 'DN') then '{10,10,10,10,10,10,15,10,3,10}'::int[]
                             else '{10,10,10,10,10,10,10,10,3,10}'::int[] end);
    execute format('insert into %I (distributorid, vouchernumber, voucherdate, vendorcode, productcode, salequantity,
                        freequantity, chalannumber, chalandate, packing, prst, lasteditdate)
                    values ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, localtimestamp(0))',
                   (fnimporttables(filetype)).unlinked)
    using distributorid, btrim(f[1]), fnimportdate(f[2], distributorid), btrim(coalesce(f[3], '')), btrim(coalesce(f[4], '')),
          coalesce(nullif(btrim(f[5]), ''), '0')::numeric, coalesce(nullif(btrim(f[6]), ''), '0')::numeric, btrim(coalesce(f[7], '')),
          fnimportdate(f[8], distributorid), coalesce(nullif(btrim(f[9]), ''), '0')::numeric, coalesce(nullif(btrim(f[10]), ''), '0')::numeric;
end $$;

-- the line procedures of the import (line, distributor id, user who imports; the user is not kept)
create function primportsales(line text, distributorid varchar, username varchar default '') returns void language sql as $$
    select fnimportline(line, distributorid, 'SALE')
$$;

create function primportpurchase(line text, distributorid varchar, username varchar default '') returns void language sql as $$
    select fnimportline(line, distributorid, 'PURCHASE')
$$;

create function primportothertransaction(line text, distributorid varchar, username varchar default '') returns void language sql as $$
    select fnimportline(line, distributorid, 'ADJUSTMENT')
$$;

-- one line of a RETAILER (AD) file into the distributor's customers, added or updated: code, name (a CSV
-- line has the name in two fields, joined with a space), licence type, licence number, pin code, address
create function prdistributorscustomer(line text, distributorid varchar) returns void language plpgsql as $$
declare
    f text[];
begin
    if btrim(coalesce(line, '')) = '' then
        return;
    end if;
    f := fnimportfields(line, distributorid, '{10,100,10,10,7,150}');
    if array_length(f, 1) >= 7 and exists (select 1 from distributorfiletypesettings s join filetypemaster t on t.id = s.filetype
               where s.distributorid = prdistributorscustomer.distributorid and upper(t.name) = 'CSV') then
        f := array[f[1], btrim(f[2] || ' ' || f[3]), f[4], f[5], f[6], array_to_string(f[7:], ',')];
    end if;
    insert into distributorscustomermaster as m (distributorid, code, name, licencetype, licencenumber, pincode, address)
    values (prdistributorscustomer.distributorid, f[1], coalesce(f[2], ''), coalesce(f[3], ''), coalesce(f[4], ''),
            coalesce(f[5], ''), coalesce(f[6], ''))
    on conflict on constraint distributorscustomermaster_pkey do update
        set name = excluded.name, licencetype = excluded.licencetype, licencenumber = excluded.licencenumber,
            pincode = excluded.pincode, address = excluded.address;
end $$;

-- one line of a PRODUCT (PR) file: code, name, bottles per case. A new code is added to the
-- distributor's items; a known code whose name differs waits in temppr for review.
create function prdistributorsitem(line text, distributorid varchar) returns void language plpgsql as $$
declare
    f text[];
begin
    if btrim(coalesce(line, '')) = '' then
        return;
    end if;
    f := fnimportfields(line, distributorid, '{10,35,10,10}');
    perform fnmergedistributoritem(distributorid, f[1], coalesce(f[2], ''), coalesce(nullif(f[3], ''), '0')::numeric);
end $$;

create function fnmergedistributoritem(distributorid varchar, code varchar, name varchar, bpc numeric) returns void language plpgsql as $$
begin
    update distributorsitemmaster m set bottlepercase = fnmergedistributoritem.bpc
    where m.distributorid = fnmergedistributoritem.distributorid and m.code = fnmergedistributoritem.code;
    if not found then
        insert into distributorsitemmaster (distributorid, code, name, bottlepercase) values (distributorid, code, name, bpc);
    elsif exists (select 1 from distributorsitemmaster m where m.distributorid = fnmergedistributoritem.distributorid
                  and m.code = fnmergedistributoritem.code and m.name <> fnmergedistributoritem.name) then
        insert into temppr as t (distributorid, code, name) values (distributorid, code, name)
        on conflict on constraint temppr_pkey do update set name = excluded.name;
    end if;
end $$;

-- before a new-style file is imported (twice: with the period of the distributor's last file of that
-- type, then with the period of the new file): its unlinked lines of that period are deleted
create function prdeleteunlinkedsales(distributorid varchar, filetype varchar) returns void language plpgsql as $$
declare
    p record;
begin
    for p in select d.mindate, d.maxdate from distributordeleteperiod d
             where d.distributorid = prdeleteunlinkedsales.distributorid and d.filetype = prdeleteunlinkedsales.filetype loop
        execute format('delete from %I where distributorid = $1 and voucherdate >= $2 and voucherdate < $3 + interval ''1 day''',
                       (fnimporttables(filetype)).unlinked)
        using distributorid, p.mindate::date, p.maxdate::date;
    end loop;
end $$;

-- before an old-style file is imported: the distributor's lines of the file's period (dates as
-- MM/dd/yyyy), unlinked and posted, are deleted
create function prdeletesales(mindate date, maxdate date, distributorid varchar, filetype varchar) returns void language plpgsql as $$
declare
    t text;
begin
    foreach t in array array[(fnimporttables(filetype)).unlinked, (fnimporttables(filetype)).posted] loop
        execute format('delete from %I where distributorid = $1 and voucherdate >= $2 and voucherdate < $3 + 1', t)
        using distributorid, mindate, maxdate;
    end loop;
end $$;

-- linking and posting ---------------------------------------------------------------------------

-- the imported purchases with the company's supplier (supplierlink) and item (itemlink) of their codes
create view vw_linkedpurchases as
select u.distributorid, u.vouchernumber, u.voucherdate, u.vendorcode as suppliercode, s.targetid as supplierid,
       u.productcode, i.targetid as itemid, u.salequantity, u.freequantity, u.chalannumber, u.chalandate
from unlinkedpurchases u
left join supplierlink s on s.distributorid = u.distributorid and s.code = u.vendorcode
left join itemlink i on i.distributorid = u.distributorid and i.code = u.productcode;

-- A distributor's customers without a link are linked to the company's customer of the same licence number
create function sp_customerlink() returns void language sql as $$
    insert into customerlink (distributorid, code, name, targetid)
    select d.distributorid, d.code, d.name, min(c.id)
    from distributorscustomermaster d join customermaster c on c.licenceno = d.licencenumber
    where d.licencenumber <> ''
      and not exists (select 1 from customerlink l where l.distributorid = d.distributorid and l.code = d.code)
    group by d.distributorid, d.code, d.name
$$;

-- A distributor's items without a link are linked to the company's item of the same name
create function sp_itemlink() returns void language sql as $$
    insert into itemlink (distributorid, code, name, targetid)
    select d.distributorid, d.code, d.name, min(i.id)
    from distributorsitemmaster d join itemmaster i on upper(btrim(i.name)) = upper(btrim(d.name))
    where not exists (select 1 from itemlink l where l.distributorid = d.distributorid and l.code = d.code)
    group by d.distributorid, d.code, d.name
$$;

-- the customers and items that the company's masters get for a distributor's codes that link to none
-- (setting CREATE_AD_PR): ids UC<13 digits>, UI<13 digits>
create sequence unknownmasterid;

-- SP_CreateUnkCustomerUnkItem: a distributor's customers and items that the links above don't find are
-- added to the company's masters and linked to them
create function sp_createunkcustomerunkitem() returns void language plpgsql as $$
declare
    d record;
    id varchar;
begin
    perform sp_customerlink();
    for d in select m.* from distributorscustomermaster m
             where not exists (select 1 from customerlink l where l.distributorid = m.distributorid and l.code = m.code) loop
        id := 'UC' || lpad(nextval('unknownmasterid')::text, 13, '0');
        insert into customermaster (id, name, licenceno, address) values (id, coalesce(nullif(d.name, ''), d.code), d.licencenumber, d.address);
        insert into customerlink (distributorid, code, name, targetid) values (d.distributorid, d.code, d.name, id);
    end loop;
    perform sp_itemlink();
    for d in select m.* from distributorsitemmaster m
             where not exists (select 1 from itemlink l where l.distributorid = m.distributorid and l.code = m.code) loop
        id := 'UI' || lpad(nextval('unknownmasterid')::text, 13, '0');
        insert into itemmaster (id, name, bottlepercase) values (id, coalesce(nullif(d.name, ''), d.code), greatest(d.bottlepercase, 1)::int);
        insert into itemlink (distributorid, code, name, targetid) values (d.distributorid, d.code, d.name, id);
    end loop;
end $$;

-- The bulk import's RETAILER rows of a day (dd/MMM/yyyy) go into the distributors' customers (added or
-- updated), and are linked
create function sp_customerlinkdiff(importdate date) returns void language plpgsql as $$
begin
    insert into distributorscustomermaster as m (distributorid, code, name, licencetype, licencenumber, pincode, address)
    select distinct on (b.distributorid, b.code) b.distributorid, b.code, b.name, b.licencetype, b.licencenumber, b.pincode, b.address
    from distributorscustomermaster_bulkinsert b where b.insertdate::date = importdate
    order by b.distributorid, b.code, b.insertdate desc
    on conflict on constraint distributorscustomermaster_pkey do update
        set name = excluded.name, licencetype = excluded.licencetype, licencenumber = excluded.licencenumber,
            pincode = excluded.pincode, address = excluded.address;
    delete from distributorscustomermaster_bulkinsert b where b.insertdate::date = importdate;
    perform sp_customerlink();
end $$;

-- The bulk import's PRODUCT rows of a day go into the distributors' items (a changed name waits in
-- temppr for review), and are linked
create function sp_itemlinkdiff(importdate date) returns void language plpgsql as $$
declare
    b record;
begin
    for b in select distinct on (x.distributorid, x.code) x.* from distributorsitemmaster_bulkinsert x
             where x.insertdate::date = importdate order by x.distributorid, x.code, x.insertdate desc loop
        perform fnmergedistributoritem(b.distributorid, b.code, b.name, b.bpc);
    end loop;
    delete from distributorsitemmaster_bulkinsert x where x.insertdate::date = importdate;
    perform sp_itemlink();
end $$;

-- Posting: the imported lines whose customer (supplier) and item codes are linked move to the posted
-- table with the company's ids. A new-style file's period (distributordeleteperiod, once its import is
-- complete) replaces the distributor's posted lines of that period; while a distributor's import of the
-- type is not complete, its lines wait.
create function fnpostlinked(filetype varchar, links varchar) returns void language plpgsql as $$
declare
    t record := fnimporttables(filetype);
begin
    execute format('delete from %I x using distributordeleteperiod p
                    where p.filetype = $1 and p.isfilecomplete and x.distributorid = p.distributorid
                      and x.voucherdate >= p.mindate::date and x.voucherdate < p.maxdate::date + 1', t.posted) using filetype;
    delete from distributordeleteperiod p where p.filetype = fnpostlinked.filetype and p.isfilecomplete;
    execute format('with posted as (
                        delete from %1$I u using %2$I c, itemlink i
                        where c.distributorid = u.distributorid and c.code = u.vendorcode
                          and i.distributorid = u.distributorid and i.code = u.productcode
                          and not exists (select 1 from distributordeleteperiod p where p.distributorid = u.distributorid and p.filetype = $1)
                        returning u.*, c.targetid as customerid, i.targetid as itemid)
                    insert into %3$I (distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, freequantity,
                                      chalannumber, chalandate, vendorcode, productcode, packing, prst, expirydate, batchid)
                    select distributorid, vouchernumber, voucherdate, customerid, itemid, salequantity, freequantity,
                           chalannumber, chalandate, vendorcode, productcode, packing, prst, expirydate, 0 from posted',
                   t.unlinked, links, t.posted) using filetype;
end $$;

-- the one argument that LinkCustomer passes ('false') has no use that its callers show
create function prpostlinkedsales(flag boolean default false) returns void language sql as $$
    select fnpostlinked('SALE', 'customerlink')
$$;

create function prpostlinkedpurchases(flag boolean default false) returns void language sql as $$
    select fnpostlinked('PURCHASE', 'supplierlink')
$$;

create function prpostlinkedothertransaction(flag boolean default false) returns void language sql as $$
    select fnpostlinked('ADJUSTMENT', 'customerlink')
$$;

-- the batches of posted lines (setting MAINTAINBATCH): prUpdateBatch* puts the lines that posting left
-- waiting for their batch (batchid 0) into a new batch of the user who posts them
create table importbatch (
    id serial primary key,
    filetype varchar(20) not null,
    userid varchar(15) not null default '',
    batchdate timestamp not null default localtimestamp(0),
    lines int not null
);

alter table sales add column batchid int;
alter table purchases add column batchid int;
alter table othertransaction add column batchid int;

create function fnupdatebatch(filetype varchar, username varchar) returns void language plpgsql as $$
declare
    t text := (fnimporttables(filetype)).posted;
    batch int;
    n int;
begin
    execute format('select count(*) from %I where batchid = 0', t) into n;
    if n > 0 then
        insert into importbatch (filetype, userid, lines) values (filetype, coalesce(username, ''), n) returning id into batch;
        execute format('update %I set batchid = $1 where batchid = 0', t) using batch;
    end if;
end $$;

create function prupdatebatchsales(username varchar) returns void language sql as $$
    select fnupdatebatch('SALE', username)
$$;

create function prupdatebatchpurchases(username varchar) returns void language sql as $$
    select fnupdatebatch('PURCHASE', username)
$$;

create function prupdatebatchothertransaction(username varchar) returns void language sql as $$
    select fnupdatebatch('ADJUSTMENT', username)
$$;

-- the history of the distributors' customers: a row for each customer whose details are new or changed
-- since their last row
create table customerhistorylog (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null,
    licencetype varchar(50) not null,
    licencenumber varchar(50) not null,
    pincode varchar(10) not null,
    address varchar(500) not null,
    logdate timestamp not null default localtimestamp(0),
    seq bigserial    -- the order of the rows of the same second
);

create function prcustomerhistorylog() returns void language sql as $$
    insert into customerhistorylog (distributorid, code, name, licencetype, licencenumber, pincode, address)
    select m.distributorid, m.code, m.name, m.licencetype, m.licencenumber, m.pincode, m.address
    from distributorscustomermaster m
    where not exists (
        select 1 from (select h.* from customerhistorylog h where h.distributorid = m.distributorid and h.code = m.code
                       order by h.logdate desc, h.seq desc limit 1) last
        where (last.name, last.licencetype, last.licencenumber, last.pincode, last.address)
              = (m.name, m.licencetype, m.licencenumber, m.pincode, m.address))
$$;

-- the sale lines that Bizom (the field-sales application) sends again: they replace the distributor's
-- lines of the same vouchers, unlinked and posted, and wait for their links
create table bizomupdatesales (like unlinkedsales including defaults);

create function primportbizomupdatesales() returns void language plpgsql as $$
begin
    delete from unlinkedsales u using bizomupdatesales b where u.distributorid = b.distributorid and u.vouchernumber = b.vouchernumber;
    delete from sales s using bizomupdatesales b where s.distributorid = b.distributorid and s.vouchernumber = b.vouchernumber;
    insert into unlinkedsales select * from bizomupdatesales;
    delete from bizomupdatesales;
end $$;

-- template import -------------------------------------------------------------------------------

-- a template: the columns (in order) of a distributor's file SOLB_<erpcode>_TEMPLATE<id>; the first is
-- distributorid, which the import puts in front of each line
create table templatemaster (
    id varchar(15) primary key,
    templatename varchar(100) not null
);

create table templatedetails (
    templatemasterid varchar(15) not null,
    columnname varchar(100) not null,
    sequence int not null
);

-- the table of a template and its _BULKINSERT table (whose rows belong to known distributors)
create function prcreatetemplatetable(tablename varchar) returns void language plpgsql as $$
declare
    columns text;
begin
    select string_agg(format('%I varchar(200)', lower(d.columnname)), ', ' order by d.sequence) into columns
    from templatedetails d join templatemaster m on m.id = d.templatemasterid
    where lower(m.templatename) = lower(prcreatetemplatetable.tablename);
    if columns is null then
        raise exception 'There is no template %', tablename;
    end if;
    execute format('create table if not exists %I (%s)', lower(tablename), columns);
    execute format('create table if not exists %I (%s, foreign key (distributorid) references distributormaster (id))', lower(tablename) || '_bulkinsert', columns);
end $$;

-- the rows of a template's _BULKINSERT table replace their distributors' rows in the template's table
create function sp_distributortemplateposting(tablename varchar) returns void language plpgsql as $$
begin
    execute format('delete from %1$I t where t.distributorid in (select b.distributorid from %2$I b)', lower(tablename), lower(tablename) || '_bulkinsert');
    execute format('insert into %1$I select * from %2$I', lower(tablename), lower(tablename) || '_bulkinsert');
    execute format('delete from %I', lower(tablename) || '_bulkinsert');
end $$;

-- item-name review ------------------------------------------------------------------------------

-- a distributor's item takes its name in temppr (its PRODUCT/PR file) where its name is still the given
-- one (its name in the master that DisplayItem shows); then its review is done
create function prupdatedistributorsitem(distributorid varchar, code varchar, name varchar) returns void language plpgsql as $$
begin
    update distributorsitemmaster m set name = t.name
    from temppr t
    where t.distributorid = m.distributorid and t.code = m.code
      and m.distributorid = prupdatedistributorsitem.distributorid and m.code = prupdatedistributorsitem.code
      and m.name = prupdatedistributorsitem.name;
    if found then
        delete from temppr t where t.distributorid = prupdatedistributorsitem.distributorid and t.code = prupdatedistributorsitem.code;
    end if;
end $$;

-- the log of the reviewed names: the name it had, the new name, when and by whom
create table distributorsitemmasterupdate (
    distributorid varchar(15) not null,
    code varchar(30) not null,
    name varchar(200) not null,
    newname varchar(200) not null,
    updatedate timestamp not null,
    userid varchar(15) not null
);
